using System;

namespace Obrotro.LTSRAssistant.Utilities
{
    /// <summary>
    /// An error whose Message is meant for the user: the pages and the program show it as it is.
    /// </summary>
    [Serializable]
    public class GenericLTSRAssistantException : Exception
    {
        public GenericLTSRAssistantException(string message) : base(message)
        {
        }

        public GenericLTSRAssistantException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
