/*
 * Logs in by posting the credentials to https on the XenServerPort setting and keeps the answer's
 * body as the session id. GetComponents sends that id as the session query, and
 * DisconnectXenServer sends it in the path of a DELETE. A 401 at login becomes a login-failed
 * message; any other WebException becomes an unreachable message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Security;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// A session on a XenServer, opened with the given credentials.
    /// </summary>
    public class XenServerTester
    {
        private readonly string mHost;
        private readonly string mSessionId;

        public XenServerTester(string host, string userName, SecureString password)
        {
            mHost = host;
            try
            {
                // Trim removes whitespace such as a trailing newline, which would otherwise be
                // escaped into every later URL.
                mSessionId = SiteClient.Send("POST", Url("session", null), userName, password).Trim();
            }
            catch (WebException exception) when (SiteClient.StatusOf(exception) == HttpStatusCode.Unauthorized)
            {
                throw new GenericLTSRAssistantException(string.Format(Message.XenServer_LoginFailed, host), exception);
            }
            catch (WebException exception)
            {
                throw new GenericLTSRAssistantException(string.Format(Message.XenServer_Unreachable, host, exception.Message), exception);
            }
        }

        internal Dictionary<string, string> GetComponents() =>
            SiteClient.GetComponents(Url("components", "session=" + Uri.EscapeDataString(mSessionId)));

        /// <summary>
        /// Sends no credentials; the session id in the path alone names what is closed.
        /// </summary>
        public void DisconnectXenServer() => SiteClient.Send("DELETE", Url("session/" + Uri.EscapeDataString(mSessionId), null));

        /// <summary>
        /// int.Parse throws when XenServerPort is missing or not a number. A null query leaves the
        /// URL without one.
        /// </summary>
        private Uri Url(string path, string query) =>
            new UriBuilder("https", mHost, int.Parse(ConfigurationManager.AppSettings["XenServerPort"]), path) { Query = query }.Uri;
    }
}
