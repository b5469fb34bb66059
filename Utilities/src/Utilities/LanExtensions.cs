using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Utilities
{
    public static class LanExtensions
    {
        /// <summary>
        /// Whether a host (a name or an address) is on the local network: this machine, or an
        /// address of the private, link-local or unique-local ranges. A name that does not resolve
        /// is not.
        /// </summary>
        public static bool IsLanIP(string host)
        {
            IPAddress[] addresses;
            if (IPAddress.TryParse(host, out IPAddress parsed))
                addresses = new[] { parsed };
            else
            {
                try
                {
                    addresses = Dns.GetHostAddresses(host);
                }
                catch (SocketException)
                {
                    return false;
                }
            }
            return addresses.Length > 0 && addresses.All(IsLocal);
        }

        private static bool IsLocal(IPAddress address)
        {
            if (IPAddress.IsLoopback(address))
                return true;
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || (address.GetAddressBytes()[0] & 0xFE) == 0xFC
                    || (address.IsIPv4MappedToIPv6 && IsLocal(address.MapToIPv4()));
            byte[] b = address.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
        }
    }
}
