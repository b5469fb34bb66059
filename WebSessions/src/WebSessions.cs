/*
 * Limits how many sessions may use the site at once to a licensed count, shared through one
 * machine-wide counting semaphore by processes running the same assembly. The constructor reads
 * the count and opens or creates the semaphore, and callers then pair each Acquire with a Release.
 * Without a licence or with a count of zero, no semaphore is made and Acquire returns false.
 */
using System;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using LicensingModule;

namespace WebSessions
{
    public class WebSessions
    {
        readonly Semaphore semaphore;
        /// <summary>
        /// Licensed session limit; it stays zero when the licence check fails, which also leaves
        /// semaphore null.
        /// </summary>
        readonly long nSessions;

        static WebSessions theInstance;

        public WebSessions(bool checkLic = false)
        {
            // CheckState is true while a valid licence is held; without one no session is allowed.
            if (checkLic && !LicenseView.CheckState(true, false)) return;

            // A count of zero or below leaves semaphore null, so Acquire returns false and Release
            // does nothing.
            nSessions = LicenseView.GetModule("MODULE_NAME", null);
            if (nSessions <= 0) return;

            // The doubled braces emit literal braces around the assembly name, and the Global
            // prefix shares the semaphore across all logon sessions on the machine.
            string name =
                string.Format(@"Global\{{{0}}}",
                              Assembly.GetExecutingAssembly().FullName);

            try
            {
                // When another process already created the semaphore, that creator's count and
                // limit apply, not this licence's value.
                semaphore = Semaphore.OpenExisting(name);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Grants access to every user so that processes running under other accounts can
                // open the same semaphore.
                var sSec = new SemaphoreSecurity();
                sSec.AddAccessRule(new SemaphoreAccessRule(
                                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                    SemaphoreRights.FullControl,
                                    AccessControlType.Allow)
                                  );
                bool createdNew;
                semaphore = new Semaphore((int)nSessions, (int)nSessions, name, out createdNew);

                semaphore.SetAccessControl(sSec);
            }
            catch (NotSupportedException)
            {
                // Where named semaphores are unsupported, the limit covers only this process.
                semaphore = new Semaphore((int)nSessions, (int)nSessions);
            }
        }

        /// <summary>
        /// Permission to interact with the site.
        /// MUST be *immediately* balanced by Release() (possibly within a finally block)
        /// </summary>
        public bool Acquire()
        {
            bool ret = false;

            try
            {
                if (semaphore == null)
                {
                    if (GetInstance() == null) return false;
                }
                else
                {
                    // Waits in one-second slices; the loop ends once IsInstanceMissing reports
                    // true, and ret holds the result of the last wait.
                    do
                    {
                        ret = semaphore.WaitOne(1000);
                        if (IsInstanceMissing()) break;
                    } while (!IsInstanceMissing());
                }
            }
            catch (AbandonedMutexException)
            {
                // An abandoned wait still grants the slot, so it counts as acquired.
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Relinquish permission to the site to interact with another site
        /// </summary>
        public void Release()
        {
            if (semaphore == null) return;

            // Releases one slot, then repeats while IsInstanceMissing is false.
            do
            {
                semaphore.Release();
            }
            while (!IsInstanceMissing());
        }

        public long MaxSessions
        {
            get { return nSessions; }
        }

        internal static bool IsInstanceMissing()
        {
            return theInstance == null;
        }

        internal static WebSessions GetInstance()
        {
            return theInstance;
        }
    }
}
