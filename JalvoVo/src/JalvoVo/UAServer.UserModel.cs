/*
 * Part of the UAServer class that reads user settings, user and role access rights and electronic
 * signatures from a user-model database through XPO, and turns an identity's access mask and level
 * into read and write permission bits. Each database method calls CreateUserModelDataLayer, treats
 * a null result as "no user model", and opens its own UnitOfWork that is disposed before
 * returning. Only IsUserManagerEnabled keeps state between calls, in userManagerChecked and
 * userManagerEnabled. Identities that are not UserIdentityEx fall back to defaultAccessMask and
 * defaultAccessLevel. The public events forward subscriptions to private delegates, and the
 * matching On methods raise them.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using UFUAModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using XpoHelpers;
using GalvaTec;
using DevExpress.Xpo.Helpers;
using System.Windows.Forms;
using DriverBaseInterfaces;
using Utilities;
using DevExpress.Utils;
using DorsaNex;
using UFUAServerInfo;
using AlriRex;
using DrariNex;
using System.Security.Principal;
using UFInterfaces;
using DataLoggerModel;
using DataLoggerManager;


namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        /// <summary>
        /// Gives the data source title only when a data layer exists and connectionString is
        /// non-empty. Otherwise it falls back to ParentApplicationName.
        /// </summary>
        private string GetDataLayerName()
        {
            if (CreateUserModelDataLayer() == null)
                return ParentApplicationName;
            if (!string.IsNullOrEmpty(connectionString))
                return XpoHelper.GetDataSourceTitle(connectionString, true);
            else
                return ParentApplicationName;
        }
        #region Base User model
        internal bool IsUserManagerEnabled()
        {
            // The flag is set before the lookup, so the database is read at most once; later calls
            // return the cached userManagerEnabled even if the first read found no data layer or no
            // settings row.
            if (!userManagerChecked)
            {
                userManagerChecked = true;
                IDataLayer dl = CreateUserModelDataLayer();
                if (dl == null)
                {
                    return false;
                }
                using (UnitOfWork unitOfWork = new UnitOfWork(dl))
                {
                    // All settings rows are loaded, but only the first one returned is used, and
                    // the query sets no ordering.
                    var lstSettings = (from r in new XPQuery<UFUserSettings>(unitOfWork) select r).ToList();
                    if (lstSettings.Count > 0)
                    {
                        userManagerEnabled = lstSettings[0].EnableUserManager;
                        return userManagerEnabled;
                    }
                    return false;
                }
            }
            return userManagerEnabled;
        }
        /// <summary>
        /// Resolves a user's global mask and level by exact name match first, then by the first
        /// Windows group of the user that matches a role name. The ref arguments are written only
        /// when a match is found, so on a false result they keep the caller's values. A missing
        /// data layer, no match, or any exception all return false.
        /// </summary>
        internal bool TryLoadUserAccess(string strUserName, ref int nAccessMask, ref int nAccessLevel)
        {
            DevExpress.Xpo.IDataLayer dl = CreateUserModelDataLayer();
            if (dl == null)
            {
                return false;
            }
            using (UnitOfWork unitOfWork = new UnitOfWork(dl))
            {
                try
                {
                    var arr = (from r in new XPQuery<UFUser>(unitOfWork) where r.Name == strUserName select r).ToList();
                    if (arr.Count == 0)
                    {
                        // Retries the same name filter through a parallel LINQ query when the
                        // first query found nothing.
                        arr = new System.Collections.Generic.List<GalvaTec.UFUser>(from r in new XPQuery<UFUser>(unitOfWork).AsParallel() where r.Name == strUserName select r);
                    }
                    if (arr.Count > 0)
                    {
                        nAccessMask = arr[0].GlobalAccessMask;
                        nAccessLevel = arr[0].GlobalAccessLevel;
                        return true;
                    }
                    else
                    {
                        //See if user is part of a group
                        string[] strGroups = Utilities.CurrentUser.GetGroups(strUserName, false);
                        for (int i = 0; i < strGroups.Length; i++)
                        {
                            // Both sides are lower-cased, so role names match groups regardless of
                            // case, unlike the exact user-name match above.
                            var arrRole = (from r in new XPQuery<UFRole>(unitOfWork) where r.Name.ToLower() == strGroups[i].ToLower() select r).ToList();
                            if (arrRole.Count > 0)
                            {
                                // The role's AccessMask is cast to int, while AccessLevel is
                                // assigned directly.
                                nAccessMask = (int)arrRole[0].AccessMask;
                                nAccessLevel = arrRole[0].AccessLevel;
                                return true;
                            }                               
                        }
                        return false; //Not found and not in groups
                    }
                }
                catch
                {
                    //Unspecified exception
                    return false;
                }
            }
        }
        /// <summary>
        /// Uses the same two-step name lookup as TryLoadUserAccess but has no group fallback. A
        /// null result can mean no data layer, no such user, an exception, or a stored null
        /// signature, so callers cannot tell these apart.
        /// </summary>
        internal string GetUserElectronicSignature(string strUserName)
        {
            DevExpress.Xpo.IDataLayer dl = CreateUserModelDataLayer();
            if (dl == null)
            {
                return null;
            }
            using (UnitOfWork unitOfWork = new UnitOfWork(dl))
            {
                try
                {
                    var arr = (from r in new XPQuery<UFUser>(unitOfWork) where r.Name == strUserName select r).ToList();
                    if (arr.Count == 0)
                    {
                        arr = new System.Collections.Generic.List<GalvaTec.UFUser>(from r in new XPQuery<UFUser>(unitOfWork).AsParallel() where r.Name == strUserName select r);
                    }
                    if (arr.Count > 0)
                    {
                        return arr[0].ElectronicSignature;
                    }
                    else
                    {                        
                        return null;
                    }
                }
                catch
                {
                    //Unspecified exception
                    return null;
                }
            }
        }
        /// <summary>
        /// Unlike IsUserManagerEnabled, this queries the settings on every call and has no
        /// try/catch, so a failing query propagates to the caller.
        /// </summary>
        private bool IsValidationOnOSEnabled()
        {
            IDataLayer dl = CreateUserModelDataLayer();
            if (dl == null)
            {
                return false;
            }
            using (UnitOfWork unitOfWork = new UnitOfWork(dl))
            {
                var lstSettings = (from r in new XPQuery<UFUserSettings>(unitOfWork) select r).ToList();
                if (lstSettings.Count > 0)
                {
                    return lstSettings[0].EnableValidationOnOS;
                }
            }
            return false;
        }


        #endregion
        /// <summary>
        /// A non-positive requiredAccessLevel skips the level check, and a zero read or write mask
        /// means that side is unrestricted. Example: accessLevel 2 with requiredAccessLevel 3
        /// returns 0 at once. With accessMask 5, readAccessMask 4 and writeAccessMask 2, the read
        /// test gives 5&amp;4=4 and passes, while the write test gives 5&amp;2=0 and fails, so the
        /// result is 1.
        /// </summary>
        internal byte GetUserPermission(Opc.Ua.UserIdentity userIdentity, int requiredAccessLevel, int readAccessMask, int writeAccessMask)
        {
            int accessMask, accessLevel;
            bool canRead = false;
            bool canWrite = false;
            // Any identity that is not a UserIdentityEx, including null, gets the server-wide
            // defaults instead of per-user rights.
            if (!(userIdentity is UAServer.UserIdentityEx))
            {
                accessMask = defaultAccessMask;
                accessLevel = defaultAccessLevel;
            }
            else
            {
                accessMask = ((UAServer.UserIdentityEx)userIdentity).AccessMask;
                accessLevel = ((UAServer.UserIdentityEx)userIdentity).AccessLevel;
            }
            if (requiredAccessLevel > 0 && accessLevel < requiredAccessLevel)
            {
                return 0;
            }
            if (readAccessMask == 0 || ((accessMask & readAccessMask) != 0))
            {
                canRead = true;
            }
            if (writeAccessMask == 0 || ((accessMask & writeAccessMask) != 0))
            {
                canWrite = true;
            }
            // Result is a two-bit value: bit 0 from the read mask, bit 1 from the write mask, so
            // 3 means both passed, 1 only the read mask, 2 only the write mask.
            if (canRead && canWrite)
            {
                return 3;
            }
            else if (canRead)
            {
                return 1;
            }
            else if (canWrite)
            {
                return 2;
            }
            return 0;
        }


        #region Balloon event
        /// <summary>
        /// The add and remove accessors only forward to the private BalloonRaised delegate, so
        /// subscribers and raisers share one invocation list.
        /// </summary>
        public event EventHandler<BalloonEventArgs> BalloonEvent
        {
            add { BalloonRaised += value; }
            remove { BalloonRaised -= value; }
        }
        public void OnBalloonEvent(string message, ToolTipIcon icon)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave a null to invoke.
            EventHandler<BalloonEventArgs> handler = BalloonRaised;
            if (handler != null)
            {
                BalloonEventArgs args = new BalloonEventArgs()
                {
                    Message = message,
                    Icon = icon
                };
                handler(this, args);
            }
        }
        #endregion
        #region Alert Event
        public event EventHandler<string> AlertEvent
        {
            add { StatusMessageRaised += value; }
            remove { StatusMessageRaised -= value; }
        }
        /// <summary>
        /// Raises StatusMessageRaised with the bare message string and does nothing when there are
        /// no subscribers.
        /// </summary>
        public void OnAlertEvent(string message)
        {
            EventHandler<string> handler = StatusMessageRaised;
            if (handler != null)
                handler(this, message);
        }
        #endregion
        #region Server state change event
        public event EventHandler<ServerStateChangedEventArgs> ServerStateChangeEvent
        {
            add { ServerStateChanged += value; }
            remove { ServerStateChanged -= value; }
        }
        /// <summary>
        /// The event arguments carry the configured application name, so handlers subscribed to
        /// several servers can tell which one changed state.
        /// </summary>
        public void OnServerStateChangeEvent(ServerState oldState, ServerState newState)
        {
            EventHandler<ServerStateChangedEventArgs> handler = ServerStateChanged;
            if (handler != null)
            {
                ServerStateChangedEventArgs args = new ServerStateChangedEventArgs()
                {
                    ServerName = this.Configuration.ApplicationName,
                    OldState = oldState,
                    NewState = newState
                };
                handler(this, args);
            }
        }
        #endregion
    }
}
