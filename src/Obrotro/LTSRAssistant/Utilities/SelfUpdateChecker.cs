using System;
using System.Configuration;
using System.Reflection;
using System.Xml.Linq;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Messages;

namespace Obrotro.LTSRAssistant.Utilities
{
    /// <summary>
    /// Asks the update service (setting UpdateCheckUrl) for the newest version of the program.
    /// </summary>
    public class SelfUpdateChecker
    {
        private readonly string mUpdateCheckUrl;

        public SelfUpdateChecker() : this(ConfigurationManager.AppSettings["UpdateCheckUrl"])
        {
        }

        internal SelfUpdateChecker(string updateCheckUrl)
        {
            mUpdateCheckUrl = updateCheckUrl;
        }

        public bool IsUpdateAvailable { get; private set; }

        public string UpdateUrl { get; private set; }

        public string DialogTitle { get; private set; }

        public string DialogMessage { get; private set; }

        /// <summary>
        /// An update is available when the service's version is newer than this program's; any
        /// failure is logged and means no update.
        /// </summary>
        public void CheckForUpdate()
        {
            try
            {
                var update = XDocument.Parse(SiteClient.Send("GET", new Uri(mUpdateCheckUrl))).Root;
                var newest = Version.Parse((string)update.Attribute("Version"));
                UpdateUrl = (string)update.Attribute("Url");
                DialogTitle = Message.Update_DialogTitle;
                DialogMessage = string.Format(Message.Update_DialogMessage, newest, Message.ApplicationName);
                IsUpdateAvailable = newest > typeof(SelfUpdateChecker).Assembly.GetName().Version;
            }
            catch (Exception exception)
            {
                Logger.TraceException(MethodBase.GetCurrentMethod().Name, exception, false);
                IsUpdateAvailable = false;
            }
        }
    }
}
