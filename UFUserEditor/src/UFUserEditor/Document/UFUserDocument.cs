/*
 * Opens, queries and saves a store of users, roles and one settings record. The store lives either
 * in a file loaded into an XPO in-memory data store (plain XML, or encrypted text when protected)
 * or in a database reached by a connection string. FromFile builds the document, checks that it is
 * non-empty and that its protection code matches the parent, and may switch to a shared repository
 * named in the settings. The long-lived worker unit of work serves editing and SaveToFile. Most
 * lookups instead open a fresh data layer and unit of work per call, so they see only committed
 * data. Protected, Id and URI handling come from Parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Xml;
using GalvaTec;
using XpoHelpers;
using Utilities;
using Utilities.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DocumentManager.ComponentService;
using log4net;
using ViewModelLib;
using System.Reflection;
using Encryption;
using UFUserEditor.Properties;

namespace UFUserEditor.Document
{
    /// <summary>
    /// Provides access to a UF Model persisted object tree 
    /// </summary>
    public class UFUserDocument : ViewModelBase, IDocument
    {
        #region Private Static Data
        /// <summary>
        /// Logger obtained for the entry assembly under a name taken from the resources.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger(Assembly.GetEntryAssembly(), UFUserEditor.Properties.Resources.UserManager);
        /// <summary>
        /// Static, so one count is shared by every instance in the process. TryChangePassword
        /// increments it on each failure and resets it to zero on a successful change.
        /// </summary>
        private static int _wrongAttemps = 0;
        #endregion Private Static Data

        #region Private Data
        /// <summary>
        /// Xpo in memory data store (available if file node is serialized)
        /// </summary>
        private InMemoryDataStore memDS;
        /// <summary>
        /// Xpo unit of work
        /// </summary>
        private UnitOfWork worker;
        /// <summary>
        /// Xpo data layer
        /// </summary>
        private IDataLayer dataLayer;
        /// <summary>
        /// Xpo connection string if file node is a shared repository
        /// </summary>
        private string ProjectConnectionString;
        /// <summary>
        /// Full xml serialized file name for a file node
        /// </summary>
        private string xmlFileName;

        /// <summary>
        /// Set only on the document FromFile opens on a shared repository. It enables reSyncUsers
        /// and the settings reset in resetSharedConnection.
        /// </summary>
        private bool sharedFile = false;
        /// <summary>
        /// When true, SaveToFile clears the role-name cache after a successful save and then resets
        /// the flag.
        /// </summary>
        private bool bCacheDataSource = false;
        /// <summary>
        /// Cache of role names filled by GetRoleNames. Every access is made under _locker, and
        /// SaveToFile and OnDispose set it back to null.
        /// </summary>
        List<string> _ufRoles;
        private readonly object _locker = new object();
        /// <summary>
        /// Makes OnDispose do its work only once.
        /// </summary>
        protected bool bObjectDisposed;
        #endregion Private Data

        #region private methods

        /// <summary>
        /// Builds the XPO dictionary from UFUser's assembly plus ProtectionFile. A document without
        /// xmlFileName gets a fresh data layer on ProjectConnectionString. A file document gets a
        /// new ThreadSafeDataLayer on each call, but every one wraps the same memDS, so units of
        /// work made from separate calls share one set of data.
        /// </summary>
        private IDataLayer GetDataLayer()
        {
            XPDictionary dictionary = new ReflectionDictionary();
            dictionary.GetDataStoreSchema(typeof(UFUser).Assembly);
            dictionary.GetDataStoreSchema(typeof(XpoHelpers.ProtectionFile));

            // Taken by database documents, such as the shared repository, which never have
            // xmlFileName set.
            if (string.IsNullOrEmpty(xmlFileName))
                return XpoDefault.GetDataLayer(ProjectConnectionString, AutoCreateOption.DatabaseAndSchema);

            // The file is read only on the first call. Later calls reuse memDS as it stands,
            // including anything committed since.
            if (null == memDS)
            {
                memDS = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);
                // When the file does not exist, the store starts empty and the schema is created
                // on demand.
                if (File.Exists(xmlFileName))
                {
                    // Plain XML is read only when the document is not protected and the file looks
                    // like XML. Any other file, even on an unprotected document, goes through the
                    // decryption branch.
                    if (false == Protected && Utilities.IO.FileSystem.IsXmlFile(xmlFileName))
                    {
                        try
                        {
                            memDS.ReadXml(xmlFileName);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        // Reverses the format SaveToFile writes: the file text is decrypted to a
                        // Base64 string, and that string decodes to the XML bytes of the store.
                        string s = File.ReadAllText(xmlFileName);
                        var enc = RijndaelCipher.DecryptFromBase64(s, null);
                        using (MemoryStream memEncrypted = new MemoryStream(Convert.FromBase64String(enc)))
                        {
                            XmlReader rdr = XmlReader.Create(memEncrypted);
                            try
                            {
                                memDS.ReadXml(rdr);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                }
            }

            // Every file-backed data layer shares memDS. Disposing one does not discard the loaded
            // data for the others.
            return new ThreadSafeDataLayer(dictionary, memDS);
        }

        /// <summary>
        /// Must run before anything that uses worker (IsEmpty, HasMatchingId,
        /// GetGeneralUserSettings, SaveToFile). FromFile calls it right after setting the
        /// connection string and file name, which GetDataLayer reads.
        /// </summary>
        private void CreateUnitOfWork()
        {
            dataLayer = GetDataLayer();

            worker = new UnitOfWork(dataLayer);
        }

        /// <summary>
        /// Reads the protection code stored in the data. A store without one (Guid.Empty) matches
        /// any document; otherwise the code must equal c.Id.
        /// </summary>
        private bool HasMatchingId(IDocument c)
        {
            Guid g = XpoHelpers.XpoHelper.GetProtectionCode(worker);
            return (g == Guid.Empty || g == c.Id);
        }

        /// <summary>
        /// Settings are fetched before the sharedFile check. When no settings record exists, that
        /// fetch creates an unsaved one in worker. For a shared repository, the pointer to another
        /// repository is cleared in its own settings, and worker stops using optimistic locking.
        /// Both changes stay in memory until the next commit.
        /// </summary>
        private void resetSharedConnection()
        {
            var genSettings = GetGeneralUserSettings();
            if (!sharedFile)
                return;
            genSettings.SharedConnectionRepository = null;
            worker.LockingOption = LockingOption.None;
        }

        #region Access methods
        /// <summary>
        /// Returns the long-lived editing unit of work.
        /// </summary>
        private UnitOfWork getUnitOfWork()
        {
            return worker;
        }

        /// <summary>
        /// The settings are treated as a single record, and the first one found is returned. When
        /// there is none, a new UFUserSettings is created in the session and is not persisted
        /// unless that session is committed. With threadsafe set, the object comes from a unit of
        /// work that is disposed before the method returns.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public UFUserSettings GetGeneralUserSettings(bool threadsafe = false)
        {
            List<UFUserSettings> ufPars;

            if (false == threadsafe)
            {
                // The inTransaction flag makes the query include uncommitted objects in worker, so
                // a settings object created earlier but not yet saved is found again.
                XPQuery<UFUserSettings> ufParss = new XPQuery<UFUserSettings>(this.worker, true);
                ufPars = (from p in ufParss select p).ToList<UFUserSettings>();
                if (ufPars.Count == 0)
                    return new UFUserSettings(this.worker);
                return ufPars[0];
            }
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork uow = new UnitOfWork(dl))
                {
                    XPQuery<UFUserSettings> ufParss = new XPQuery<UFUserSettings>(uow, true);
                    ufPars = (from p in ufParss select p).ToList<UFUserSettings>();

                    if (ufPars.Count == 0)
                        return new UFUserSettings(uow);
                    return ufPars[0];
                }
            }
        }
        #endregion Access methods

        #region Private Methods
        /// <summary>
        /// Runs only for shared repositories. For each duplicated role or user name it deletes one
        /// entry. Example with two roles named A: if the first A seen is newly created, the later A
        /// is deleted; if the first is already persisted, the first is deleted and the later one
        /// remains. Roles are visited by Name, users by Oid.
        /// </summary>
        private void reSyncUsers()
        {
            if (false == sharedFile)
                return;

            // Remove duplicated roles
            Dictionary<string, UFRole> dbRolesDict = new Dictionary<string, UFRole>();
            foreach (UFRole r in GetRoles())
            {
                if (!dbRolesDict.ContainsKey(r.Name))
                {
                    dbRolesDict.Add(r.Name, r);
                    continue;
                }

                UFRole duplicate = dbRolesDict[r.Name];
                if (worker.IsNewObject(duplicate))
                    duplicate = r;
                worker.Delete(duplicate);
            }

            // Remove duplicated users
            Dictionary<string, UFUser> dbDict = new Dictionary<string, UFUser>();
            foreach (UFUser u in GetAllUsers())
            {
                if (!dbDict.ContainsKey(u.Name))
                {
                    dbDict.Add(u.Name, u);
                    continue;
                }

                UFUser duplicate = dbDict[u.Name];
                if (worker.IsNewObject(duplicate))
                    duplicate = u;
                worker.Delete(duplicate);
            }
        }
        #endregion Private Methods

        #region Access methods

        /// <summary>
        /// Matches the exact name in worker, including uncommitted users. Single throws when there
        /// is no match or more than one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public UFUser GetUserByName(string name)
        {
            XPQuery<UFUser> ufPars = new XPQuery<UFUser>(this.worker, true);
            return (from p in ufPars where p.Name == name select p).Single();
        }

        /// <summary>
        /// Same as GetUserByName, but for roles: exactly one role must carry the name, or Single
        /// throws.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public UFRole GetRoleByName(string name)
        {
            XPQuery<UFRole> ufPars = new XPQuery<UFRole>(this.worker, true);
            return (from p in ufPars where p.Name == name select p).Single();
        }

        /// <summary>
        /// The first call reads sorted names through a fresh unit of work, so only committed roles
        /// appear, and copies them into the cache. Later calls return the cached list itself, which
        /// is a different instance from the one the first call returned.
        /// </summary>
        internal IList<string> GetRoleNames()
        {
            lock (_locker)
            {
                if (null != _ufRoles)
                    return _ufRoles;

                using (IDataLayer dl = GetDataLayer())
                {
                    using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                    {
                        XPQuery<UFRole> ufParss = new XPQuery<UFRole>(unitOfWork, true);
                        List<string> result;
                        result = (from p in ufParss orderby p.Name select p.Name).ToList();
                        if (null == _ufRoles) _ufRoles = new List<string>();
                        _ufRoles.AddRange(result);
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Uses a fresh unit of work, so only committed users are listed, sorted by name.
        /// </summary>
        internal IList<string> GetUserNames()
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    XPQuery<UFUser> ufParss = new XPQuery<UFUser>(unitOfWork, true);
                    return (from p in ufParss orderby p.Name select p.Name).ToList();
                }
            }
        }

        /// <summary>
        /// Queries the given unit of work or worker in transaction, so uncommitted roles are
        /// included, sorted by name.
        /// </summary>
        internal IList<UFRole> GetRoles(UnitOfWork uow = null)
        {
            UnitOfWork unitOfWork = uow ?? worker;

            XPQuery<UFRole> ufParss = new XPQuery<UFRole>(unitOfWork, true);
            return (from p in ufParss orderby p.Name select p).ToList();
        }

        /// <summary>
        /// Returns 0 when no role has that name, since FirstOrDefault yields the int default.
        /// </summary>
        internal int GetRoleAccessLevel(string c)
        {
            XPQuery<UFRole> ufPars = new XPQuery<UFRole>(this.worker, true);
            return (from p in ufPars where p.Name == c select p.AccessLevel).FirstOrDefault();
        }

        /// <summary>
        /// AsParallel turns the filter into in-memory PLINQ over all loaded users, which allows the
        /// case-insensitive string.Compare. Lookup order: a user with an assigned role gives that
        /// role's name; otherwise the first group from CurrentUser.GetGroups that names a role
        /// (case-insensitive) wins; otherwise the result is empty.
        /// </summary>
        internal string GetUserRoleName(string name)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, name, true) == 0 && p.UFRoleAss != null).ToList();

                    if (pars.Count > 0)
                        return pars[0].UFRoleAss.Name;

                    string[] collAllAccessFiles = CurrentUser.GetGroups(name, true);

                    if (null != collAllAccessFiles)
                    {
                        XPQuery<UFRole> ufPars = new XPQuery<UFRole>(unitOfWork, true);
                        foreach (string s in collAllAccessFiles)
                        {
                            List<UFRole> userRoles = (from p in ufPars
                                                      where p.Name.ToLower() == s.ToLower()
                                                      select p).ToList<UFRole>();
                            if (userRoles.Count > 0)
                            {
                                return userRoles[0].Name;
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The name matches case-insensitively. An unknown user gives an empty string.
        /// </summary>
        internal string GetElectronicSignature(string name)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, name, true) == 0).ToList();

                    if (pars.Count > 0)
                        return pars[0].ElectronicSignature;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns 0 for unknown credentials, -1 if the password must be changed and 1 otherwise
        /// </summary>
        internal int GetPasswordExpiryStatus(string name, string password)
        {
            // The name matches case-insensitively and the password case-sensitively. Example with
            // PasswordExpiresInDays 90: changed 100 days ago gives -1, changed 30 days ago gives
            // 1. A value of 0 or less never expires, and ForcePasswordChangeFirstLogin always
            // gives -1.
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, name, true) == 0 && string.Compare(p.Password, password, false) == 0).ToList();

                    if (pars.Count > 0)
                    {
                        if (pars[0].ForcePasswordChangeFirstLogin)
                            return -1;

                        if (pars[0].PasswordExpiresInDays > 0)
                        {
                            // LastDateTimeChanged is compared with UtcNow, matching the UTC value
                            // TryChangePassword stores.
                            TimeSpan t = DateTime.UtcNow - pars[0].LastDateTimeChanged;
                            if (t.TotalDays >= pars[0].PasswordExpiresInDays)
                                return -1;
                        }
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The length check runs first and treats a null password as length 0. Example: a minimum
        /// of 8 rejects "abc" without touching the attempt counter. On a match, the user is updated
        /// in a separate unit of work, and SaveToFile commits that unit of work and rewrites the
        /// file.
        /// </summary>
        internal bool TryChangePassword(string name, string oldPassword, string newPassword)
        {
            UFUserSettings settings = GetGeneralUserSettings();
            if ((newPassword?.Length ?? 0) < settings.MinRequiredPasswordLength)
                return false;

            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, name, true) == 0 && string.Compare(p.Password, oldPassword, false) == 0).ToList();

                    if (pars.Count > 0)
                    {
                        _wrongAttemps = 0;
                        pars[0].Password = newPassword;
                        pars[0].LastDateTimeChanged = DateTime.UtcNow;
                        pars[0].ForcePasswordChangeFirstLogin = false;
                        // Committing this unit of work writes into the shared memDS, so the file
                        // that SaveToFile then writes contains the new password.
                        SaveToFile(false, true, unitOfWork, false);
                        return true;
                    }
                }
            }

            // Failures count up across calls. From the fourth failure the caller waits that many
            // seconds: the 4th waits 4 s, the 5th waits 5 s. Only a successful change resets the
            // count.
            if (++_wrongAttemps > 3)
                Thread.Sleep(_wrongAttemps * 1000);
            return false;
        }

        /// <summary>
        /// An unknown user counts as expired. forceChange or the first-login flag makes the
        /// password expired at once; otherwise it uses the same day-based rule as
        /// GetPasswordExpiryStatus.
        /// </summary>
        internal bool IsPasswordExpired(string name, bool forceChange = false)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, name, true) == 0).ToList();

                    if (pars.Count > 0)
                    {
                        bool expired = pars[0].ForcePasswordChangeFirstLogin | forceChange;
                        if (!expired && pars[0].PasswordExpiresInDays > 0)
                        {
                            TimeSpan t = DateTime.UtcNow - pars[0].LastDateTimeChanged;
                            expired = t.TotalDays >= pars[0].PasswordExpiresInDays;
                        }
                        return expired;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// c must be a Guid string, or the Guid constructor throws. If a role has that NodeId, the
        /// method returns the users of the first such role. Otherwise it returns users whose own
        /// NodeId matches and who have a role. Keys are user names, so a repeated name makes
        /// Dictionary.Add throw.
        /// </summary>
        internal Dictionary<string, string> GetUserEmailsByNode(string c)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    Guid guidFam = new Guid(c);
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    XPQuery<UFRole> ufPars = new XPQuery<UFRole>(unitOfWork, true);
                    List<UFRole> lstFam = (from p in ufPars
                                           where p.NodeId == guidFam
                                           select p).ToList<UFRole>();

                    if (0 != lstFam.Count)
                    {
                        XPQuery<UFUser> ufParss = new XPQuery<UFUser>(unitOfWork, true);
                        (from p in ufParss
                         where p.UFRoleAss == lstFam[0]
                         select p).ToList<UFUser>().ForEach(x => dict.Add(x.Name, x.Email));
                        return dict;
                    }
                    XPQuery<UFUser> ufParss1 = new XPQuery<UFUser>(unitOfWork, true);
                    (from p in ufParss1
                     where p.NodeId == guidFam && p.UFRoleAss != null
                     select p).ToList<UFUser>().ForEach(x => dict.Add(x.Name, x.Email));
                    return dict;
                }
            }
        }

        /// <summary>
        /// Returns seven strings in a fixed order that callers read by position: from address,
        /// server, port, SSL/TLS flag, authentication flag, user name, password. Example: port 587
        /// becomes "587", and flags become "True" or "False". Without a settings record, the
        /// defaults of a new UFUserSettings are returned.
        /// </summary>
        internal IList<string> GetSmtpSettings()
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<string> result = new List<string>();
                    XPQuery<UFUserSettings> ufParss = new XPQuery<UFUserSettings>(unitOfWork, true);
                    UFUserSettings par;
                    List<UFUserSettings> pars = (from p in ufParss select p).ToList();
                    if (0 == pars.Count)
                        par = new UFUserSettings(unitOfWork);
                    else
                        par = pars[0];

                    result.Add(par.StaticFromAddress);
                    result.Add(par.ServerAddress);
                    result.Add(par.PortNumber.ToString());
                    result.Add(par.EnableSSLTLS.ToString());
                    result.Add(par.EnAutentication.ToString());
                    result.Add(par.UserName);
                    result.Add(par.Password);
                    return result;
                }
            }
        }

        /// <summary>
        /// A matching user returns GlobalAccessLevel even when it has no role. Otherwise the first
        /// group that names a role gives that role's AccessLevel, and 0 is returned when nothing
        /// matches.
        /// </summary>
        internal int GetAccessLevel(string key)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, key, true) == 0).ToList();

                    if (pars.Count > 0)
                        return pars[0].GlobalAccessLevel;

                    string[] collAllAccessFiles = CurrentUser.GetGroups(key, true);

                    if (null != collAllAccessFiles)
                    {
                        XPQuery<UFRole> ufPars = new XPQuery<UFRole>(unitOfWork, true);
                        foreach (string s in collAllAccessFiles)
                        {
                            List<UFRole> userRoles = (from p in ufPars
                                                      where p.Name.ToLower() == s.ToLower()
                                                      select p).ToList();
                            if (userRoles.Count > 0)
                            {
                                return userRoles[0].AccessLevel;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// A user's own positive value wins, then its role's positive value, else 0. Example: user
        /// 0 and role 300 give 300.
        /// </summary>
        internal int GetAutoLogoutSeconds(string c)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, c, true) == 0).ToList();

                    if (pars.Count > 0)
                    {
                        if (pars[0].AutoLogoutSeconds > 0)
                            return pars[0].AutoLogoutSeconds;
                        if (pars[0].UFRoleAss != null && pars[0].UFRoleAss.AutoLogoutSeconds > 0)
                            return pars[0].UFRoleAss.AutoLogoutSeconds;
                        return 0;
                    }

                    // Groups are tried only when no user record matches the name.
                    var collAllGroupsInFolder = CurrentUser.GetGroups(c, true);

                    if (null != collAllGroupsInFolder)
                    {
                        XPQuery<UFRole> ufPars = new XPQuery<UFRole>(unitOfWork, true);

                        foreach (string grp in collAllGroupsInFolder)
                        {
                            List<UFRole> userRoles = (from p in ufPars
                                                      where p.Name.ToLower() == grp.ToLower()
                                                      select p).ToList();
                            if (userRoles.Count > 0)
                            {
                                // The first group that names a role decides, even when that role's
                                // value is 0.
                                return userRoles[0].AutoLogoutSeconds;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Same lookup order as GetAccessLevel. Roles whose AccessMask is null are skipped, so the
        /// search goes on to the next group instead of stopping.
        /// </summary>
        internal int GetAccessMask(string key)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, key, true) == 0).ToList();

                    if (pars.Count > 0)
                        return pars[0].GlobalAccessMask;

                    string[] collAllAccessFiles = CurrentUser.GetGroups(key, true);

                    if (null != collAllAccessFiles)
                    {
                        XPQuery<UFRole> ufPars = new XPQuery<UFRole>(unitOfWork, true);
                        foreach (string s in collAllAccessFiles)
                        {
                            List<UFRole> userRoles = (from p in ufPars
                                                      where p.Name.ToLower() == s.ToLower()
                                                      select p).ToList();
                            if (userRoles.Count > 0 && userRoles[0].AccessMask.HasValue)
                            {
                                return userRoles[0].AccessMask.Value;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The name matches case-insensitively. An unknown user gives an empty string.
        /// </summary>
        internal string GetGlobalCultureName(string c)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, c, true) == 0).ToList();

                    if (pars.Count > 0)
                        return pars[0].GlobalCultureName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetGlobalCultureName, returning the converter name.
        /// </summary>
        internal string GetGlobalConverterName(string c)
        {
            using (IDataLayer dl = GetDataLayer())
            {
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    List<UFUser> pars = new XPQuery<UFUser>(unitOfWork, true).AsParallel()
                        .Where(p => string.Compare(p.Name, c, true) == 0).ToList();

                    if (pars.Count > 0)
                        return pars[0].GlobalConverterName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Includes uncommitted users of the given session or worker, ordered by Oid.
        /// </summary>
        internal IList<UFUser> GetAllUsers(UnitOfWork c = null)
        {
            UnitOfWork unitOfWork = c ?? worker;

            XPQuery<UFUser> ufPars = new XPQuery<UFUser>(unitOfWork, true);
            return (from p in ufPars orderby p.Oid select p).ToList();
        }

        /// <summary>
        /// Builds an in-memory XPO connection string for the file. FromFile also sets xmlFileName,
        /// so GetDataLayer takes the memDS path rather than using this string.
        /// </summary>
        private static string OneUFUserXmlFile(string path)
        {
            string fileName = BuildFilePath(path);

            return InMemoryDataStore.GetConnectionString("Data Source=" + fileName);
        }

        /// <summary>
        /// The file name is built from three settings values joined with no separator.
        /// </summary>
        internal static string BuildFilePath(string path)
        {
            return Path.Combine(path,
                   Settings.Default.TypeLabel + Settings.Default.DefaultProjectName + Settings.Default.DefaultFileExt);
        }

        /// <summary>
        /// Returns null for an empty path or any unexpected failure. Otherwise it returns either
        /// the file document or, when the settings name a shared repository and bCheckShared is
        /// set, a document on that repository. With bCreateNew false, a missing or (with
        /// bCheckEmpty) empty store also gives null.
        /// </summary>
        public static UFUserDocument FromFile(string path, IDocumentManager c, IDocument parent, bool bCreateNew = true, bool bCheckEmpty = true, bool bCheckShared = true)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return null;

                string connectionString = OneUFUserXmlFile(path);
                string xmlFileStr = BuildFilePath(path);
                // The document works on a copy named with CoreExt appended, made from the base
                // file only if the copy does not exist yet. If the copy fails, the error is
                // ignored and the base path stays in use.
                string itemFile = xmlFileStr + Settings.Default.CoreExt;
                try
                {
                    if (false == File.Exists(itemFile))
                        File.Copy(xmlFileStr, itemFile);
                    xmlFileStr = itemFile;
                }
                catch
                {
                }

                if (false == bCreateNew && false == string.IsNullOrEmpty(xmlFileStr) && false == File.Exists(xmlFileStr))
                    return null;

                // The private fields must be set before CreateUnitOfWork, because GetDataLayer
                // reads them.
                UFUserDocument commonDB = new UFUserDocument(null)
                {
                    ProjectConnectionString = connectionString,
                    xmlFileName = xmlFileStr,
                    Parent = parent
                };
                commonDB.CreateUnitOfWork();

                // Check the file is empty
                if (false == bCreateNew && bCheckEmpty && commonDB.IsEmpty)
                {
                    commonDB.Dispose();
                    return null;
                }

                // A protection code that does not match the parent's Id makes the document
                // unusable. It is disposed and the failure is logged.
                if (false == commonDB.HasMatchingId(parent))
                {
                    commonDB.Dispose();
                    log.ErrorFormat(UFUserEditor.Properties.Resources.ErrorValidatingDocument, path);
                    return null;
                }

                // For the file document this only fetches the settings, because sharedFile is
                // false.
                commonDB.resetSharedConnection();
                string sharedRepository = commonDB.GetGeneralUserSettings().SharedConnectionRepository;
                if (false == bCheckShared || string.IsNullOrEmpty(sharedRepository))
                    return commonDB;

                UFUserDocument jDoc = null;
                try
                {
                    // The shared document has no Parent, so its Protected is false, its Id is
                    // Guid.Empty and rootBase falls back to a null directory.
                    jDoc = new UFUserDocument(null)
                    {
                        ProjectConnectionString = sharedRepository,
                        sharedFile = true
                    };
                    jDoc.CreateUnitOfWork();

                    if (false == bCreateNew && bCheckEmpty && jDoc.IsEmpty)
                    {
                        jDoc.Dispose();
                        return null;
                    }

                    // On success the file document is disposed and only the shared one is kept.
                    jDoc.resetSharedConnection();
                    commonDB.Dispose();
                    return jDoc;
                }
                catch (Exception ex)
                {
                    // A failed shared open falls back to the already opened file document.
                    log.Error(string.Format(UFUserEditor.Properties.Resources.ErrorOpeningSharedRepository, sharedRepository), ex);
                    if (null != jDoc)
                        jDoc.Dispose();
                }

                return commonDB;
            }
            catch
            {
                log.ErrorFormat(UFUserEditor.Properties.Resources.ErrorReadingDocument, path);
            }
            return null;
        }

        /// <summary>
        /// Duplicates are removed through worker even when another unit of work is given. The order
        /// matters: set or remove the protection code, commit, then rewrite the file. memDS holds
        /// only committed data, so writing before the commit would lose the changes. Any exception
        /// makes the result false.
        /// </summary>
        public bool SaveToFile(bool discargechanges = false, bool bForceSave = false, UnitOfWork u=null, bool forceEncryption = false)
        {
            UnitOfWork uow = u ?? worker;
            if (null == uow) return false;

            try
            {
                // Save Users
                reSyncUsers();

                if (!string.IsNullOrEmpty(xmlFileName))
                {
                    if (forceEncryption || Protected)
                    {
                        // Associate to a file to store ProtectionCode appinfo
                        XpoHelpers.XpoHelper.AddProtectionCode(uow, Id);
                    }
                    else
                    {
                        XpoHelpers.XpoHelper.RemoveProtectionCode(uow);
                    }
                }

                // After this commit a failure can still occur while writing the file, which also
                // returns false even though the data is already in memDS.
                uow.CommitChanges();

                if (!string.IsNullOrEmpty(xmlFileName))
                {
                    if (File.Exists(xmlFileName))
                    {
                        try
                        {
                            // A failure to delete the old file is ignored and the write below
                            // still runs.
                            File.Delete(xmlFileName);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (forceEncryption || Protected)
                    {
                        // Writes the reverse of the read path in GetDataLayer: store XML, then
                        // Base64, then encrypted Base64 text. The file is thus readable only
                        // through the decryption branch.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            XmlWriter wrt = XmlWriter.Create(ms);
                            memDS.WriteXml(wrt);
                            wrt.Flush();
                            wrt.Close();
                            var s = Convert.ToBase64String(ms.ToArray());
                            var encryPt = RijndaelCipher.EncryptToBase64(s, null);
                            File.WriteAllText(xmlFileName, encryPt);
                        }
                    }
                    else
                    {
                        // Unprotected documents are written as plain XML, which GetDataLayer
                        // recognises on the next load.
                        memDS.WriteXml(xmlFileName);
                    }
                }

                // The cache is reset under _locker so GetRoleNames cannot read it halfway through.
                if (bCacheDataSource)
                {
                    bCacheDataSource = false;
                    lock (_locker)
                    {
                        if (null != _ufRoles)
                            _ufRoles.Clear();
                        _ufRoles = null;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion Access methods
        /// <summary>
        /// Constructor for a new in memory empty file. Use in conjunction with FromFile method
        /// </summary>
        private UFUserDocument(UFUserDocument template)
        {
        }
        #endregion private methods

        #region Disposing
        /// <summary>
        /// Raised from OnDispose before the unit of work and data layer are released.
        /// </summary>
        public event EventHandler Disposing;
        public virtual void OnDisposing(object sender)
        {
            var handler = Disposing;
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }
        #endregion

        #region Implements IDocument interface

        /// <summary>
        /// Most IDocument members delegate to Parent and fall back to local values when it is null.
        /// </summary>
        [Browsable(false)]
        public IDocument Parent { get; set; }
        [Browsable(false)]
        public IList<IDocument> Childs {
            get
            {
                // Always null: this document has no children.
                return null;
            }
        }

        /// <summary>
        /// Taken from Parent, or empty when there is none; Theme below follows the same rule.
        /// </summary>
        [Browsable(false)]
        public string ProjectType => Parent != null ? Parent.ProjectType : string.Empty;

        [Browsable(false)]
        public string Theme => Parent != null ? Parent.Theme : string.Empty;

        /// <summary>
        /// Null when there is no Parent.
        /// </summary>
        public Uri GetSpecialFolder(SpecialFolders specialFolder)
        {
            return Parent?.GetSpecialFolder(specialFolder) ?? null;
        }

        /// <summary>
        /// Without a Parent, an absolute URI is returned as it is and a relative one gives null.
        /// </summary>
        public Uri MakeAbosoluteUri(Uri relative)
        {
            if (null == relative)
                return null;
            if (null != Parent)
                return Parent.MakeAbosoluteUri(relative);
            if (relative.IsAbsoluteUri)
                return relative;
            else
                return null;
        }

        /// <summary>
        /// Walks up to the topmost document and returns the result of that document's own call.
        /// </summary>
        public IDocument UpdateParentFromUri(Uri relative)
        {
            if (Parent == null)
            {
                return this;
            }

            return Parent.UpdateParentFromUri(relative);
        }
        
        /// <summary>
        /// The reverse of MakeAbosoluteUri: without a Parent, a relative URI is returned as it is
        /// and an absolute one gives null.
        /// </summary>
        public Uri MakeRelativeUri(Uri absolute)
        {
            if (null == absolute)
                return null;
            if (null != Parent)
                return Parent.MakeRelativeUri(absolute);
            if (!absolute.IsAbsoluteUri)
                return absolute;
            else
                return null;
        }

        /// <summary>
        /// Without a Parent this is the folder of the working file. With no file name,
        /// Path.GetDirectoryName gives null.
        /// </summary>
        [Browsable(false)]
        public string rootBase => Parent != null ? Parent.rootBase : Path.GetDirectoryName(xmlFileName);

        [Browsable(false)]
        public string rootBaseDB => Parent != null ? Parent.rootBaseDB : string.Empty;

        /// <summary>
        /// Decides between the encrypted and the plain file format on load and save.
        /// </summary>
        [Browsable(false)]
        public bool Protected => Parent?.Protected ?? false;

        /// <summary>
        /// Guid.Empty without a Parent, which HasMatchingId treats as matching any store.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid Id => Parent?.Id ?? Guid.Empty;

        /// <summary>
        /// Taken from the working file name.
        /// </summary>
        public string Title => Path.GetFileNameWithoutExtension(xmlFileName);

        [Browsable(false)]
        public string FilePath => xmlFileName;

        [Browsable(false)]
        public bool IsEmpty
        {
            // Counts users in worker, including uncommitted ones, so a store with only roles still
            // counts as empty.
            get { return GetAllUsers().Count == 0; }
        }

        [Browsable(false)]
        public bool IsRoot => false;

        /// <summary>
        /// Services come only from Parent; without one the result is null.
        /// </summary>
        public object GetService(Type type)
        {
            if (null == Parent) return null;
            return Parent.GetService(type);
        }

        /// <summary>
        /// Subscribers to Disposing are notified before anything is released. The worker is
        /// disconnected before it is disposed, and the role cache is cleared under the same lock
        /// that GetRoleNames uses.
        /// </summary>
        protected override void OnDispose()
        {
            if (bObjectDisposed)
                return;

            bObjectDisposed = true;
            OnDisposing(this);
            base.OnDispose();

            if (null != worker)
            {
                worker.Disconnect();
                worker.Dispose();
            }
            worker = null;

            if (null != dataLayer)
            {
                dataLayer.Dispose();
                dataLayer = null;
            }

            lock (_locker)
            {
                if (null != _ufRoles)
                    _ufRoles.Clear();
                _ufRoles = null;
            }
        }
        #endregion
    }
}
