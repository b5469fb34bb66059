// Licence state of the server (namespace LicensingModule). The licence runtime is not part of
// this tree: this class is written to refuse, so no module is licensed and every licensed
// quantity is zero.
using System;

namespace LicensingModule
{
    public static class LicenseView
    {
        /// <summary>Raised when the licence key has been read or has changed.</summary>
        public static event EventHandler KeyChangeEvent;

        /// <summary>Checks the application's licence state: true when a valid licence is held, which
        /// never happens here.</summary>
        public static bool CheckState(bool atStartup, bool silent)
        {
            return false;
        }

        /// <summary>Reads the licence key: none is found, which listeners are told.</summary>
        public static void Read()
        {
            KeyChangeEvent?.Invoke(null, EventArgs.Empty);
        }

        public static bool GetModules(string module)
        {
            return false;
        }

        public static bool GetModules(string module, string option)
        {
            return false;
        }

        /// <summary>The licensed quantity of a module (tags, alarms, ...): none.</summary>
        public static long GetModule(string module)
        {
            return 0L;
        }

        public static long GetModule(string module, object option)
        {
            return 0L;
        }
    }
}
