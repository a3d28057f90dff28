using System.Net;
using System.Net.Sockets;

namespace Obrotro.LTSRAssistant.Utilities
{
    public static class HostnameUtilities
    {
        /// <summary>
        /// True only for a whole IPv4 address (four parts) or an IPv6 address; IPAddress.TryParse
        /// alone would also take a host name such as "1" for 0.0.0.1.
        /// </summary>
        public static bool TryParseIPAddress(string text, out IPAddress address)
        {
            if (!IPAddress.TryParse(text, out address))
            {
                return false;
            }
            if (address.AddressFamily == AddressFamily.InterNetwork && text.Split('.').Length != 4)
            {
                address = null;
                return false;
            }
            return true;
        }
    }
}
