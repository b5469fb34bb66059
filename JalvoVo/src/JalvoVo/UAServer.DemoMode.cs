using System;
using System.Diagnostics;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;
using Utilities.Logger;

namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        /// <summary>Demo mode lasts twelve ticks of this period, then the server exits.</summary>
        private static readonly TimeSpan DemoModeTick = TimeSpan.FromMinutes(10);

        /// <summary>Sets the state the server reports in ServerStatus.State.</summary>
        private void SetServerState(ServerState state)
        {
            ServerInternal.CurrentState = state;
        }

        /// <summary>
        /// Watches the licence: while the server licence is missing the server runs in demo mode,
        /// whose timer ends the process after twelve ticks; a valid licence read later quits demo
        /// mode.
        /// </summary>
        private sealed partial class DemoModeChecker
        {
            internal UAServer Server;
            internal bool isLicenseBlocked;
            internal bool wasSuspended;
            internal int failedCheckCount;
            private int expiredTicks;

            internal void OnLicenseStatusChanged(object sender, EventArgs e)
            {
                bool valid = Server.EndVirtualDisk();
                Server.isLicenceValid = valid;
                lock (Server.lockObject)
                {
                    if (valid)
                    {
                        failedCheckCount = 0;
                        if (isLicenseBlocked)
                        {
                            isLicenseBlocked = false;
                            Server.housekeepingTimer?.Dispose();
                            Server.housekeepingTimer = null;
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource, Properties.Resources.DemoModeQuitted, EventLogEntryType.Information, LoggerDestination.EventLog);
                        }
                        wasSuspended = false;
                        return;
                    }

                    failedCheckCount++;
                    if (isLicenseBlocked)
                        return;
                    isLicenseBlocked = true;
                    expiredTicks = 0;
                    Server.housekeepingTimer = new Timer(ExpireDemoMode, null, DemoModeTick, DemoModeTick);
                    if (wasSuspended)
                    {
                        wasSuspended = false;
                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.DemoModeRunning, 0), EventLogEntryType.Warning, LoggerDestination.EventLog);
                    }
                }
            }
        }
    }
}
