using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// The account this process runs under, and the groups of an account.
    /// </summary>
    public static class CurrentUser
    {
        /// <summary>
        /// Whether the process runs as userName (case-insensitive); a domain, when given, must
        /// match too.
        /// </summary>
        public static bool IsEqualTo(string userName, string domainName)
        {
            if (!string.Equals(Environment.UserName, userName, StringComparison.OrdinalIgnoreCase))
                return false;
            return string.IsNullOrEmpty(domainName) || string.Equals(Environment.UserDomainName, domainName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The names of the groups an account belongs to ("DOM\user" or "user"). With recursive,
        /// groups reached through other groups are included where the system nests them (Windows
        /// domains); the local group files of other systems do not nest.
        /// </summary>
        public static string[] GetGroups(string userName, bool recursive)
        {
            // No account (a lookup made for no user) belongs to no group.
            if (string.IsNullOrEmpty(userName))
                return new string[0];
            string name = userName.Contains("\\") ? userName.Substring(userName.LastIndexOf('\\') + 1) : userName;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return GetWindowsGroups(name, recursive);
            HashSet<string> groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string primaryGroupId = null;
            if (File.Exists("/etc/passwd"))
                foreach (string line in File.ReadAllLines("/etc/passwd"))
                {
                    string[] fields = line.Split(':');
                    if (fields.Length > 3 && fields[0] == name)
                        primaryGroupId = fields[3];
                }
            if (File.Exists("/etc/group"))
                foreach (string line in File.ReadAllLines("/etc/group"))
                {
                    string[] fields = line.Split(':');
                    if (fields.Length > 3 && (fields[2] == primaryGroupId || fields[3].Split(',').Contains(name)))
                        groups.Add(fields[0]);
                }
            return groups.ToArray();
        }

        private static string[] GetWindowsGroups(string name, bool recursive)
        {
#if NETFRAMEWORK
            using (var context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine))
            using (var user = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, name))
            {
                if (user == null)
                    return new string[0];
                var found = recursive ? user.GetAuthorizationGroups() : user.GetGroups();
                return found.Select(g => g.Name).ToArray();
            }
#else
            return new string[0];
#endif
        }
    }
}
