/*
 * Builds and checks a machine key of the form "hardwareId@mac". The hardware id comes from WMI
 * (the processor's ProcessorId, or a fallback class and property when that is empty), and the mac
 * comes from the first suitable network adapter. GetMacAddress produces the key, and
 * MatchesAdapterSpec later splits a stored key and accepts it when either half still matches this
 * machine. Both paths share FindAdapterMac, which applies the same adapter filters in two passes:
 * wired Ethernet first, then any non-wireless adapter. WMI failures are swallowed and treated as
 * an empty id.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace Network.Adapters
{
    internal sealed class MacAddressProvider
    {
        /// <summary>
        /// value used in place of the mac address when no adapter is found
        /// </summary>
        internal static object expectedPrefix = "NOMAC";

        /// <summary>
        /// Matched as substrings against the lowercased adapter description, so these entries must
        /// stay lowercase to ever match.
        /// </summary>
        private static readonly string[] ExcludedAdapterKeywords =
        {
            "excluded-adapter-1",
            "excluded-adapter-2",
            "excluded-adapter-3",
            "excluded-adapter-4",
            "excluded-adapter-5"
        };

        /// <summary>
        /// method to get the system key made of processor id and mac address
        /// </summary>
        /// <returns></returns>
        internal static string GetMacAddress()
        {
            // Stays empty if WMI throws or the property is null, which triggers the fallback query
            // below.
            string processorId = string.Empty;

            try
            {
                using (ManagementClass mngmntClass = new ManagementClass("Win32_Processor"))
                using (ManagementObjectCollection moc = mngmntClass.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        if (mo.Properties["ProcessorId"].Value != null)
                        {
                            processorId = mo.Properties["ProcessorId"].Value.ToString();
                        }

                        // Only the first processor instance is read, even when its ProcessorId is
                        // null.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(processorId))
            {
                try
                {
                    using (ManagementClass mngmntClass = new ManagementClass("FALLBACK_WMI_CLASS"))
                    using (ManagementObjectCollection moc = mngmntClass.GetInstances())
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            if (mo.Properties["FALLBACK_WMI_PROPERTY"].Value != null)
                            {
                                processorId = mo.Properties["FALLBACK_WMI_PROPERTY"].Value.ToString();
                            }

                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // A null filter accepts any adapter that passes the type and exclusion checks.
            string macAddress = FindAdapterMac(null);

            // A key is still produced when only one of the two parts was found; for example,
            // processor id "ABC" with no adapter gives "ABC@NOMAC", and no processor id with a mac
            // of "001122334455" gives "@001122334455".
            if (string.IsNullOrEmpty(processorId) && string.IsNullOrEmpty(macAddress))
            {
                throw new InvalidOperationException("Unable to read a hardware identifier.");
            }

            if (string.IsNullOrEmpty(macAddress))
            {
                macAddress = (string)expectedPrefix;
            }

            return string.Format("{0}@{1}", processorId, macAddress);
        }

        /// <summary>
        /// method to get the mac address of a matching network adapter
        /// </summary>
        /// <param name="nameFilter">mac address to look for, or empty for any adapter</param>
        /// <returns></returns>
        private static string FindAdapterMac(string nameFilter)
        {
            // PhysicalAddress.ToString gives uppercase hex digits with no separators, which is the
            // same form that filters are compared against.
            string macAddress = NetworkInterface
                                .GetAllNetworkInterfaces()
                                .Where(nic => MatchesAdapter(nic, nameFilter))
                                .Select(nic => nic.GetPhysicalAddress().ToString())
                                .FirstOrDefault();

            // An adapter with an empty physical address also lands here, so the broader second
            // pass still runs.
            if (!string.IsNullOrEmpty(macAddress))
            {
                return macAddress;
            }

            // The second pass accepts any non-wireless type, so it can return an adapter that the
            // first pass rejected by type.
            macAddress = NetworkInterface
                         .GetAllNetworkInterfaces()
                         .Where(nic => IsPreferredAdapter(nic, nameFilter))
                         .Select(nic => nic.GetPhysicalAddress().ToString())
                         .FirstOrDefault();
            return macAddress;
        }

        /// <summary>
        /// checks wired adapters
        /// </summary>
        private static bool MatchesAdapter(NetworkInterface nic, string nameFilter)
        {
            NetworkInterfaceType type = nic.NetworkInterfaceType;

            if (type != NetworkInterfaceType.Ethernet
                && type != NetworkInterfaceType.Ethernet3Megabit
                && type != NetworkInterfaceType.FastEthernetFx
                && type != NetworkInterfaceType.FastEthernetT
                && type != NetworkInterfaceType.GigabitEthernet)
            {
                return false;
            }

            if (IsExcludedAdapter(nic))
            {
                return false;
            }

            // When a filter is given, the returned value equals the filter, so callers use the
            // result only as a found or not-found signal.
            if (string.IsNullOrEmpty(nameFilter))
            {
                return true;
            }

            return nic.GetPhysicalAddress().ToString() == nameFilter;
        }

        /// <summary>
        /// checks any other non-wireless adapter
        /// </summary>
        private static bool IsPreferredAdapter(NetworkInterface nic, string nameFilter)
        {
            // Wireless adapters are never used, which keeps the key stable when Wi-Fi hardware
            // changes.
            if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
            {
                return false;
            }

            if (IsExcludedAdapter(nic))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nameFilter))
            {
                return true;
            }

            return nic.GetPhysicalAddress().ToString() == nameFilter;
        }

        private static bool IsExcludedAdapter(NetworkInterface nic)
        {
            // Lowercasing makes the match case-insensitive against the lowercase keyword list.
            string description = nic.Description.ToLower();
            return ExcludedAdapterKeywords.Any(keyword => description.Contains(keyword));
        }

        /// <summary>
        /// validation for system info
        /// </summary>
        /// <param name="c">system key</param>
        /// <returns></returns>
        internal static bool MatchesAdapterSpec(object c)
        {
            // The cast throws if the argument is a non-string object.
            string sysInfo = (string)c;

            if (string.IsNullOrEmpty(sysInfo))
            {
                return false;
            }

            string[] arr = sysInfo.Split('@');
            string macAddress = string.Empty;

            if (arr.Count() == 0)
            {
                return false;
            }

            // For "ABC@001122334455", the adapter is checked first and "ABC" is tried only if no
            // adapter has that address; for "ABC@NOMAC", only "ABC" is checked.
            if (arr.Count() > 1)
            {
                if (arr[1] != (string)expectedPrefix)
                {
                    macAddress = FindAdapterMac(arr[1]);
                }

                if (!string.IsNullOrEmpty(macAddress))
                {
                    return true;
                }

                return MatchesHardwareKey(arr[0]);
            }

            // Without an '@', the whole string is tried first as a mac address and then as a
            // hardware id.
            macAddress = FindAdapterMac(sysInfo);

            if (!string.IsNullOrEmpty(macAddress))
            {
                return true;
            }

            return MatchesHardwareKey(sysInfo);
        }

        /// <summary>
        /// compares the key with the processor id, or with the fallback value when no processor id is found
        /// </summary>
        private static bool MatchesHardwareKey(string key)
        {
            string processorId = string.Empty;

            try
            {
                using (ManagementClass mngmntClass = new ManagementClass("Win32_Processor"))
                using (ManagementObjectCollection moc = mngmntClass.GetInstances())
                {
                    // Unlike GetMacAddress, every processor instance is compared, and an instance
                    // with a null id keeps the previous instance's value.
                    foreach (ManagementObject mo in moc)
                    {
                        if (mo.Properties["ProcessorId"].Value != null)
                        {
                            processorId = mo.Properties["ProcessorId"].Value.ToString();
                        }

                        if (string.Equals(processorId, key))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // The fallback is consulted only when no processor id could be read at all, so a
            // readable but different processor id rejects the key.
            if (!string.IsNullOrEmpty(processorId))
            {
                return false;
            }

            try
            {
                // Uses the same fallback source as GetMacAddress, so keys built from it can still
                // be matched here.
                using (ManagementClass mngmntClass = new ManagementClass("FALLBACK_WMI_CLASS"))
                using (ManagementObjectCollection moc = mngmntClass.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        if (mo.Properties["FALLBACK_WMI_PROPERTY"].Value != null)
                        {
                            processorId = mo.Properties["FALLBACK_WMI_PROPERTY"].Value.ToString();
                        }

                        if (string.Equals(processorId, key))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
