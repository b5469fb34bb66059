using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UFUAServerInfo.Properties;
using Opc.Ua;
using Utilities;

namespace UFUAServerInfo
{
    /// <summary>
    /// Class used for retrieving server configuration parameters
    /// </summary>
    public class UFUAServerInfo
    {
        /// <summary>
        /// The file name of the process (executable) running the UFUA client server
        /// </summary>
        /// <returns>Executable name</returns>
        public static string GetProcessName()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.DefaultServerExe;
        }

        /// <summary>
        /// Returns the configured file name of the tray executable, including its extension.
        /// </summary>
        public static string GetSysTrayProcessName()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.SysTrayApp;
        }

        /// <summary>
        /// The folder containing the client server configuration
        /// </summary>
        /// <returns>File path of client server</returns>
        public static string GetServerFolder()
        {
            return GetPathFromChild();
        }

        /// <summary>
        /// The name of the client server without the extension
        /// </summary>
        /// <returns>Server name</returns>
        public static string GetServerName()
        {
            return Path.GetFileNameWithoutExtension(global::UFUAServerInfo.Properties.Settings.Default.DefaultServerExe);
        }

        /// <summary>
        /// The full path of the current server executable
        /// </summary>
        /// <returns>Server file path</returns>
        public static string GetServerPath()
        {
            return string.Format("{0}\\{1}", GetServerFolder(), global::UFUAServerInfo.Properties.Settings.Default.DefaultServerExe);
        }

        /// <summary>
        /// The full path of the current configuration file for the running server
        /// </summary>
        /// <returns>Server configuration path</returns>
        public static string GetServerConfigFile()
        {
            return string.Format("{0}\\{1}", GetServerFolder(), global::UFUAServerInfo.Properties.Settings.Default.DefaultServerConfig);
        }

        /// <summary>
        /// The XPO database connection string
        /// </summary>
        /// <returns>Connection string</returns>
        public static string GetDefaultConnectionString()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.XpoDefaultConnectionString;
        }

        /// <summary>
        /// The end of the extension of the audit trace table
        /// </summary>
        /// <returns>Suffix</returns>
        public static string GetAuditTraceSuffix()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.AuditSuffix;
        }

        /// <summary>
        /// The separator character used in dynamic settings
        /// </summary>
        /// <returns>Separator character</returns>
        public static char GetDynSettingsSeparator()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.DynSettingsSeparator;
        }

        /// <summary>
        /// The root node name reserved for folders used to hold tags
        /// </summary>
        /// <returns>Root node name</returns>
        public static string GetTagRootName()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.TagsRootName;
        }

        /// <summary>
        /// The root node name reserved for packed tags for alias
        /// </summary>
        /// <returns>Root node name</returns>
        public static string GetDefaultAliasRootName()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.DefaultAliasRootName;
        }

        /// <summary>
        /// The root node name reserved for folders used to hold alarms
        /// </summary>
        /// <returns>Root node name</returns>
        public static string GetAlarmRootName()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.AlarmsRootName;
        }

        /// <summary>
        /// Reserved root node name used to hold the drivers endpoints
        /// </summary>
        /// <returns>Node name</returns>
        public static string GetDriverRootName()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.DriversRootName;
        }

        /// <summary>
        /// Folder where the driver configurations are stored
        /// </summary>
        /// <returns>Driver configuration folder</returns>
        public static string GetDriversFolder()
        {
            // The path is built with a literal backslash, so it is only valid on Windows-style
            // paths.
            return string.Format("{0}\\Drivers", GetPathFromChild());
        }

        /// <summary>
        /// Given a driver path it normalises the path removing the specific part of the path
        /// </summary>
        /// <param name="path">Driver path</param>
        /// <returns>Driver path suitable for UI display</returns>
        public static string GetDriversUIName(string path)
        {
            // Every occurrence of "\Drivers" is replaced, not only the folder added by
            // GetDriversFolder, so a parent folder with that name is also renamed.
            return path.Replace("\\Drivers", "\\Config");
        }

        /// <summary>
        /// The file path for the list of drivers that are known to this client server
        /// </summary>
        /// <returns>Driver list file path</returns>
        public static string GetDriverListFile()
        {
            return string.Format("{0}\\Drivers.List.xml", GetPathFromChild());
        }

        /// <summary>
        /// Extracts the addresses that the client server is monitoring from the configuration.
        /// </summary>
        /// <returns>List of addresses the client server is monitoring</returns>
        public static IList<string> GetCurrentApplicationBaseAddresses()
        {
            List<string> values = new List<string>();
            ServerConfiguration xCurrentConfiguration = GetCurrentServerConfiguration();
            // The addresses are copied into a new list, so callers may modify the result without
            // touching the cached configuration.
            if (xCurrentConfiguration.BaseAddresses.Count > 0)
                values.AddRange(xCurrentConfiguration.BaseAddresses);
            return values;
        }

        private static ServerConfiguration xCurrentConfiguration = null;
        /// <summary>
        /// Reads the OPC UA standard config out of the current server configuration
        /// </summary>
        public static ServerConfiguration GetCurrentServerConfiguration()
        {
            // The configuration is loaded once and cached for the life of the process. Edits to
            // the config file after the first call are not seen. This is a plain static field with
            // no locking.
            if (xCurrentConfiguration == null)
            {
                ApplicationConfiguration xApplicationCfg = ApplicationConfigurationHelper.LoadConfiguration(GetServerConfigFile());
                if (xApplicationCfg != null)
                {
                    xCurrentConfiguration = xApplicationCfg.ServerConfiguration;
                }
                else
                    xCurrentConfiguration = new ServerConfiguration();
            }
            return xCurrentConfiguration;
        }

        /// <summary>
        /// CFR21 audit parameter
        /// </summary>
        public static string GetCFR21UserNameSetting()
        {
            return global::UFUAServerInfo.Properties.Settings.Default.CFR21UserName;
        }

        /// <summary>
        /// CFR21 audit parameter
        /// </summary>
        public static string GetCFR21UserName()
        {
            string xSetting = global::UFUAServerInfo.Properties.Settings.Default.CFR21UserName;

            // Order matters: the double-backslash form is tested before the single one, because
            // "A\\B" would otherwise split into "A", "", "B" and return the empty middle part.
            // Here "A\\B" gives "B".
            if (xSetting.IndexOf(@"\\") != -1)
            {
                return xSetting.Substring(xSetting.IndexOf(@"\\") + 2);
            }

            if (xSetting.IndexOf(@"\") != -1)
            {
                return xSetting.Split('\\')[1];
            }

            // The UPN form "user@dom" gives "user". A setting with no separator, such as the
            // default "NExT_IO_Server", is returned unchanged.
            if (xSetting.IndexOf("@") != -1)
            {
                return xSetting.Split('@')[0];
            }

            return xSetting;
        }

        /// <summary>
        /// CFR21 audit parameter
        /// </summary>
        public static string GetCFR21DomainName()
        {
            string xSetting = global::UFUAServerInfo.Properties.Settings.Default.CFR21UserName;

            // The double-backslash form is treated as having no domain, matching GetCFR21UserName,
            // which takes everything after it as the user name.
            if (xSetting.IndexOf(@"\\") != -1)
            {
                return null;
            }
            if (xSetting.IndexOf(@"\") != -1)
            {
                return xSetting.Split('\\')[0];
            }
            // For "user@dom" the domain is "dom"; with several '@' only the text between the first
            // and second is returned.
            if (xSetting.IndexOf("@") != -1)
            {
                return xSetting.Split('@')[1];
            }

            // A plain name carries no domain, so callers must handle null here.
            return null;
        }

        /// <summary>
        /// Gets the folder containing the client server configuration
        /// </summary>
        private static string GetPathFromChild()
        {
            Assembly xAssembly = Assembly.GetExecutingAssembly();
            // The path is lowered only to make the search case-insensitive; the substring is then
            // cut from the original Location, so the returned folder keeps its real casing.
            string xPath = xAssembly.Location.ToLower();
            string xDefaultAssemblyName = xAssembly.GetName().Name.ToLower() + ".dll";
            // The match is on the first occurrence, so a folder whose name contains the same
            // "name.dll" text would cut the path early.
            int iPosition = xPath.IndexOf(xDefaultAssemblyName);
            if (iPosition != -1)
            {
                // The result keeps its trailing separator, e.g. "C:\Srv\" from
                // "C:\Srv\UFUAServerInfo.dll". Callers that add "\\" therefore produce a doubled
                // separator, which Windows path handling accepts.
                return xAssembly.Location.Substring(0, iPosition);
            }
            // When the file name does not match the assembly name, every derived path becomes
            // relative, such as "\Drivers".
            return string.Empty;
        }
    }
}
