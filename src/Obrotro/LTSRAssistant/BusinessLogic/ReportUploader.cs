/*
 * Builds the upload address from the UploadUrl setting, with the package's file name as the name
 * query, and posts the package's bytes with Basic credentials through SiteClient. Success is
 * logged. Web failures become errors whose message is shown to the user: a 401 answer reads as
 * refused, and any other WebException as unreachable with its own text.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// Sends a report package to the upload service (setting UploadUrl) with the upload account.
    /// </summary>
    public static class ReportUploader
    {
        public static void Upload(string package, string userName, SecureString password)
        {
            // Setting Query replaces any query already in UploadUrl. Only the file name is sent,
            // escaped, so "C:\r\a b.zip" gives name=a%20b.zip.
            var uri = new UriBuilder(ConfigurationManager.AppSettings["UploadUrl"]) { Query = "name=" + Uri.EscapeDataString(Path.GetFileName(package)) }.Uri;
            try
            {
                SiteClient.Send("POST", uri, userName, password, File.ReadAllBytes(package));
                Logger.TraceInfo(typeof(ReportUploader).Name, "Uploaded {0} to {1}.", package, uri);
            }
            catch (WebException exception) when (SiteClient.StatusOf(exception) == HttpStatusCode.Unauthorized)
            {
                // This filtered catch is tried first, so a rejected user name or password is not
                // reported as unreachable.
                throw new GenericLTSRAssistantException(Message.Upload_Refused, exception);
            }
            catch (WebException exception)
            {
                throw new GenericLTSRAssistantException(string.Format(Message.Upload_Unreachable, exception.Message), exception);
            }
        }
    }
}
