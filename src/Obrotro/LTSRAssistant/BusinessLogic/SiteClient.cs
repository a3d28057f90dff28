using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Obrotro.LTSRAssistant.Crypto;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// HTTP requests to the site's hosts. HTTPS certificates go through the service's pinning.
    /// </summary>
    internal static class SiteClient
    {
        /// <summary>
        /// Sends one request and returns the answer's body; a WebException when there is no
        /// answer or the answer is an error.
        /// </summary>
        internal static string Send(string method, Uri uri, string userName = null, SecureString password = null, byte[] body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Timeout = 15000;
            // A new connection each time, so a certificate is checked on every request.
            request.KeepAlive = false;
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                LTSRAssistantService.Instance.ValidateServerCertificate(uri, certificate, errors);
            if (userName != null)
            {
                string plainPassword = string.Empty;
                password?.Unpack(out plainPassword);
                request.Headers[HttpRequestHeader.Authorization] =
                    "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + plainPassword));
            }
            if (body != null || method == "POST")
            {
                body = body ?? new byte[0];
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The components a host lists: type → version.
        /// </summary>
        internal static Dictionary<string, string> GetComponents(Uri uri) =>
            Baseline.ReadVersions(XDocument.Parse(Send("GET", uri)).Root);

        internal static HttpStatusCode? StatusOf(WebException exception) =>
            (exception.Response as HttpWebResponse)?.StatusCode;
    }
}
