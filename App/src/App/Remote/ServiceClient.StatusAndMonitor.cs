/*
 * Static members of ServiceClient that report license values (serial, expiry date, local check),
 * set and read suspend flags, expose a key-change event, and run two background loops. The loops
 * and ManageMonitorThread share the fields isShuttingDown, monitorThread, requestEvent,
 * reportSignal and instanceMutex. Each loop re-reads isShuttingDown after every wake, so setting
 * that flag and signalling the matching event is how a loop is made to end. IsLicensed and the
 * suspend methods read the same licenseState and InstanceHolder80 flags.
 */
using System;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Management;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;
using System.Windows.Forms;
namespace App.Remote
{
    /// <summary>
    /// NORDEVIA SDK 接口类
    /// </summary>
    public sealed partial class ServiceClient
    {
        /// <summary>
        /// 获取SN码
        /// </summary>
        public static string GetSerial()
        {
            string serial;
            // In the ErrorService state the stored value is not read at all, and a value built
            // from TaskSlot is returned instead.
            if (licenseState == LicenseState.ErrorService)
            {
                return SessionSlot.Invoke(TaskSlot.Invoke(1412, TaskSlot.Primary), InstanceHolder44.Invoke(InstanceHolder44.Shared44A), SessionSlot.Instance);
            }
            serial = InstanceHolder43.Invoke(CartPool.Invoke(CartPool.Slot03), null, InstanceHolder43.Shared43C);
            // The stored serial is returned only when this check returns false; otherwise the
            // result is the value TaskSlot builds from 6542.
            if (!AddressSlot.Invoke(serial, AddressSlot.Slot01))
            {
                return serial;
            }
            return TaskSlot.Invoke(6542, TaskSlot.Primary);
        }

        /// <summary>
        /// 获取到期时间
        /// </summary>
        public static DateTime GetExpiringDate()
        {
            DateTime expiry;
            string text;
            // Initialised because it is passed by ref below; DateTime.MinValue is the result for
            // every failure.
            expiry = DateTime.MinValue;
            text = InstanceHolder43.Invoke(CartPool.Invoke(CartPool.Slot07), null, InstanceHolder43.Shared43C);
            // Callers cannot tell a missing value from an unparsable one, because both give
            // DateTime.MinValue.
            if (text == null)
            {
                return DateTime.MinValue;
            }
            if (MarginSlot.Invoke(text, Uk2B2gCAOB, MarginSlot.Bottom))
            {
                return DateTime.MinValue;
            }
            // Parsing uses the culture object from InstanceHolder42 with DateTimeStyles.None, and
            // expiry is returned only when the call reports success.
            if (InstanceHolder45.Invoke(text, InstanceHolder42.Invoke(InstanceHolder42.Shared42), DateTimeStyles.None, ref expiry, InstanceHolder45.Shared45))
            {
                return expiry;
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// 检测是本机否在局域网中连接过授权服务器
        /// </summary>
        /// <param name="recheck">是否重使授权服务器中检测 （默认false）</param>
        public static bool CheckLocal(bool recheck = false)
        {
            // The recheck flag is compared against false here, and a true result from this call
            // ends the method with false before the stored value is looked at.
            if (InstanceHolder03.Invoke(recheck, false, InstanceHolder03.Shared03))
            {
                return false;
            }
            // The result is true only when this check passes and licenseState is
            // AuthenticationSuccess at the same moment.
            if (AddressSlot.Invoke(CartPool.Invoke(CartPool.Slot08), AddressSlot.Slot03))
            {
                return licenseState == LicenseState.AuthenticationSuccess;
            }
            return false;
        }
        /// <summary>
        /// 暂停授权操作（睡眠）
        /// </summary>
        public static void Suspend()
        {
            // Sets the flag with true only; SetSuspendState writes a flag with a value the caller
            // chooses.
            InstanceHolder39.Invoke(true, InstanceHolder39.Shared39E);
        }
        /// <summary>
        /// 判断当前是否处于睡眠状态
        /// </summary>
        public static bool IsSuspended()
        {
            // Reads the same flag that IsLicensed checks, so while this returns true IsLicensed
            // returns false unless cachedLicenseValid is false.
            return InstanceHolder80.Invoke(InstanceHolder80.Shared80D);
        }

        /// <summary>
        /// 强制状态下睡眠
        /// </summary>
        public static bool IsForciblySuspended()
        {
            return InstanceHolder80.Invoke(InstanceHolder80.Shared80E);
        }

        /// <summary>
        /// SN码过期时触发
        /// </summary>
        public static event EventHandler<NORDEVIAEventArgs> KeyChangeEvent
        {
            // Add and remove use a compare-and-swap retry loop on keyChangeHandler. If another
            // thread changes the field between the read and the swap, CompareExchange returns the
            // newer delegate and the loop rebuilds from it, so concurrent subscriptions are not
            // lost.
            add
            {
                EventHandler<NORDEVIAEventArgs> words = keyChangeHandler;
                EventHandler<NORDEVIAEventArgs> nordeViaEventArg;
                do
                {
                    nordeViaEventArg = words;
                    EventHandler<NORDEVIAEventArgs> nordeViaEventArg1 = (EventHandler<NORDEVIAEventArgs>)ThreadSlot.Invoke(nordeViaEventArg, value, ThreadSlot.Primary);
                    words = System.Threading.Interlocked.CompareExchange<EventHandler<NORDEVIAEventArgs>>(ref keyChangeHandler, nordeViaEventArg1, nordeViaEventArg);
                }
                while ((object)words != (object)nordeViaEventArg);
            }
            remove
            {
                EventHandler<NORDEVIAEventArgs> words = keyChangeHandler;
                EventHandler<NORDEVIAEventArgs> nordeViaEventArg;
                do
                {
                    nordeViaEventArg = words;
                    // The remove path differs from add only in passing ThreadSlot.Secondary.
                    EventHandler<NORDEVIAEventArgs> nordeViaEventArg1 = (EventHandler<NORDEVIAEventArgs>)ThreadSlot.Invoke(nordeViaEventArg, value, ThreadSlot.Secondary);
                    words = System.Threading.Interlocked.CompareExchange<EventHandler<NORDEVIAEventArgs>>(ref keyChangeHandler, nordeViaEventArg1, nordeViaEventArg);
                }
                while ((object)words != (object)nordeViaEventArg);
            }
        }
        /// <summary>
        /// Takes object rather than NORDEVIAEventArgs, and the cast below throws
        /// InvalidCastException if anything else is passed.
        /// </summary>
        private static void RaiseKeyChange(object args)
        {
            EventHandler<NORDEVIAEventArgs> handler;
            // Copying to a local means an unsubscribe on another thread between the null check and
            // the call cannot leave a null delegate to invoke. The sender is null because the
            // event is static.
            handler = keyChangeHandler;
            if (handler != null)
            {
                handler(null, (NORDEVIAEventArgs)args);
            }
        }
        private static void RunBackgroundCheck(object state)
        {
            // The priority is set to Lowest before any work, so the loop yields to foreground
            // threads.
            ReplySlot.Invoke(InstanceHolder78.Invoke(InstanceHolder78.Shared78), ThreadPriority.Lowest, ReplySlot.Instance);
            // endedAt is stamped once, before the first round; each later round stamps
            // lastCheckTime instead.
            endedAt = InstanceHolder72.Invoke(InstanceHolder72.Shared72B);
            SyncSlot.Invoke(true, SyncSlot.Secondary);
            NetworkPool.Invoke(NetworkPool.Slot02);
            while (!isShuttingDown)
            {
                InstanceHolder62.Invoke(reportSignal, BorderSlot.Invoke(BorderSlot.Left), InstanceHolder62.Shared62);
                // isShuttingDown is re-read right after the call on reportSignal, so a shutdown
                // that happens during that call skips the next round.
                if (isShuttingDown)
                {
                    return;
                }
                lastCheckTime = InstanceHolder72.Invoke(InstanceHolder72.Shared72B);
                SyncSlot.Invoke(true, SyncSlot.Secondary);
                NetworkPool.Invoke(NetworkPool.Slot02);
            }
        }

        /// <summary>
        /// The decision runs under a lock on serialSource, which is released in finally only when
        /// lockTaken shows it was acquired. With the Shared80F flag on and no thread, a thread
        /// running MonitorLoop is created and stored. With the flag off and a thread present, the
        /// thread is detached from monitorThread and requestEvent is signalled, so MonitorLoop
        /// re-reads the flag and exits.
        /// </summary>
        private static void ManageMonitorThread()
        {
            object lockObject = serialSource;
            bool lockTaken = false;
            System.Threading.Thread previous = null;
            try
            {
                SizeSlot.Invoke(lockObject, ref lockTaken, SizeSlot.Instance);
                if (isShuttingDown)
                {
                    return;
                }
                if (InstanceHolder80.Invoke(InstanceHolder80.Shared80F))
                {
                    if (monitorThread == null)
                    {
                        System.Threading.Thread thread = new System.Threading.Thread(new ParameterizedThreadStart(MonitorLoop));
                        InstanceHolder54.Invoke(thread, true, InstanceHolder54.Shared54G);
                        // The field is assigned before DelaySlot acts on the thread, so a second
                        // call sees a non-null monitorThread and does not create another.
                        monitorThread = thread;
                        DelaySlot.Invoke(monitorThread, DelaySlot.Slot11);
                        if (requestEvent != null)
                        {
                            CookieSlot.Invoke(requestEvent, CookieSlot.Entry);
                        }
                    }
                }
                else if (monitorThread != null)
                {
                    if (requestEvent != null)
                    {
                        CookieSlot.Invoke(requestEvent, CookieSlot.Entry);
                    }
                    previous = monitorThread;
                    monitorThread = null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    WindowSlot.Invoke(lockObject, WindowSlot.Instance);
                }
            }
            // The old thread is handled after the lock is released, so no lock is held while that
            // call runs on the retired thread.
            if (previous != null)
            {
                DelaySlot.Invoke(previous, DelaySlot.Slot09);
            }
        }

        private static bool IsLicensed()
        {
            // A cached false skips both flag checks. For example, with cachedLicenseValid false
            // and licenseState AuthenticationSuccess, the result is true even while IsSuspended is
            // true. A null or true cache requires Shared80G on, Shared80D off and success.
            if (cachedLicenseValid.HasValue && !cachedLicenseValid.Value)
            {
                return licenseState == LicenseState.AuthenticationSuccess;
            }
            if (!InstanceHolder80.Invoke(InstanceHolder80.Shared80G))
            {
                return false;
            }
            if (InstanceHolder80.Invoke(InstanceHolder80.Shared80D))
            {
                return false;
            }
            return licenseState == LicenseState.AuthenticationSuccess;
        }

        private static void MonitorLoop(object state)
        {
            ReplySlot.Invoke(InstanceHolder78.Invoke(InstanceHolder78.Shared78), ThreadPriority.Lowest, ReplySlot.Instance);
            while (!isShuttingDown)
            {
                InstanceHolder62.Invoke(requestEvent, BorderSlot.Invoke(BorderSlot.Right), InstanceHolder62.Shared62);
                // The loop also ends when the Shared80F flag goes off, which ManageMonitorThread
                // relies on to retire the thread.
                if (isShuttingDown || !InstanceHolder80.Invoke(InstanceHolder80.Shared80F))
                {
                    break;
                }
                NetworkPool.Invoke(NetworkPool.Slot03);
                NetworkPool.Invoke(NetworkPool.Slot04);
            }
            // After the loop ends the Shared39F flag is set, and any held instanceMutex is passed
            // to DelaySlot and cleared, so it is handled only once.
            InstanceHolder39.Invoke(true, InstanceHolder39.Shared39F);
            if (instanceMutex != null)
            {
                DelaySlot.Invoke(instanceMutex, DelaySlot.Slot10);
                instanceMutex = null;
            }
        }

        private static void SetSuspendState(bool suspend = false)
        {
            try
            {
                // Every exception is swallowed, so a failure here leaves the flag write possibly
                // done but the follow-up step skipped.
                InstanceHolder39.Invoke(suspend, InstanceHolder39.Shared39A);
                if (licenseState == LicenseState.AuthenticationFailure)
                {
                    // The extra step runs only in the AuthenticationFailure state.
                    NetworkPool.Invoke(NetworkPool.Slot05);
                }
            }
            catch
            {
            }
        }
        private static void SetForcedState(bool enabled = false)
        {
            try
            {
                InstanceHolder39.Invoke(enabled, InstanceHolder39.Shared39B);
                if (instanceMutex != null)
                {
                    // The extra step runs only while instanceMutex is held; exceptions are
                    // swallowed as in SetSuspendState.
                    NetworkPool.Invoke(NetworkPool.Slot06);
                }
            }
            catch
            {
            }
        }
        private static void LoadLicenseEntries()
        {
            try
            {
                // A null source means nothing is loaded and nothing is stored.
                string source = CartPool.Invoke(CartPool.Slot09);
                if (source != null)
                {
                    var m = ShardSlot.Invoke(source, null, ShardSlot.Primary);
                    // When the BufferPool slot is null, NetworkPool.Slot07 runs first, before that
                    // slot is read again for the comparison.
                    if (BufferPool.Invoke(BufferPool.Slot17) == null)
                    {
                        NetworkPool.Invoke(NetworkPool.Slot07);
                    }
                    if (SchedulerSlot.Invoke(BufferPool.Invoke(BufferPool.Slot17), m, SchedulerSlot.Primary))
                    {
                        // m is stored only when the comparison succeeds. Each string that
                        // ReplicaSlot yields from m with the '@' separator is then stored one by
                        // one. An exception midway is swallowed and leaves the entries before it
                        // stored.
                        InstanceHolder06.Invoke(m, InstanceHolder06.Shared06B);
                        Enumerable.ToList<string>(ReplicaSlot.Invoke(m, new char[] { '@' }, ReplicaSlot.Instance)).ForEach(delegate (string x)
                        {
                            InstanceHolder06.Invoke(x, InstanceHolder06.Shared06E);
                        });
                    }
                }
            }
            catch
            {
            }
        }


    }
}
