using System.Collections.ObjectModel;
using System.Linq;

namespace Obrotro.LTSRAssistant.UI.Common
{
    /// <summary>
    /// The messages a page shows, one per key, in the order they were first posted.
    /// </summary>
    public class DisplayableMessageQueue : ObservableCollection<DisplayableMessageQueue.DisplayableMessage>
    {
        public enum SeverityLevel
        {
            Info,
            Success,
            Progress,
            Error,
        }

        public class DisplayableMessage
        {
            public string Key { get; set; }

            public string Text { get; set; }

            public SeverityLevel Severity { get; set; }
        }

        /// <summary>
        /// Adds the message, or replaces the one posted under the same key.
        /// </summary>
        public void PostMessage(string key, string text, SeverityLevel severity)
        {
            var message = new DisplayableMessage { Key = key, Text = text, Severity = severity };
            int index = IndexOf(this.FirstOrDefault(m => m.Key == key));
            if (index >= 0)
            {
                this[index] = message;
            }
            else
            {
                Add(message);
            }
        }

        public void RemoveMessage(string key)
        {
            Remove(this.FirstOrDefault(m => m.Key == key));
        }
    }
}
