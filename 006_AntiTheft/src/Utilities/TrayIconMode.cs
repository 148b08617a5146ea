/////////////////////////////////////////////////////////////////////////////////////////////
// Description: This class implement two change states in the UI only, tray icon and
// normal mode.  The tray icon provides clean interface to the application on runtime.

// These methods require elevated privileges (the Utility Management is used at install as
// it requires such privileges) - currently here just for reference for later use if required.

//////////////////////////////////////////////////////////////////////////////////////////////
using System;
using Microsoft.Win32;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Manages named values under the Run key of HKLM. These values start programs at logon, and
    /// writing them needs administrative rights.
    /// </summary>
    public class TrayIconMode
    {
        // Member const's
        private const string RUN_REG_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        // Member attributes
        private static TrayIconMode ObjTrayModeInstance = null;
        private static RegistryKey regKey;

        /// <summary>
        /// regKey is static and only this constructor assigns it. The static methods below
        /// therefore need GetTrayIconModeInstance to have been called first, or regKey is null.
        /// </summary>
        private TrayIconMode() {

            // assume HKLM ...
            regKey = Registry.LocalMachine;
        }

        public static TrayIconMode GetTrayIconModeInstance()
        {
            if (ObjTrayModeInstance == null) {
                return new TrayIconMode();
            }
            
            return ObjTrayModeInstance;
        }

        /// <summary>
        /// Same as update. SetValue overwrites an existing value of that name.
        /// </summary>
        public static void create(string name, string exe_path) {
            update(name, exe_path);
        }
        public static void delete(string name) {
            RegistryKey rk = null;
            try {
                // OpenSubKey returns null if the Run key is missing, and the call below then
                // fails. DeleteValue throws if no value has that name.
                rk = regKey.OpenSubKey(RUN_REG_KEY, true);
                rk.DeleteValue(name);
            }
            catch (Exception) {
                // throw up to caller
                throw;
            }
            finally {
                if (rk != null) rk.Close();
            }
        }
        public static void update(string name, string exe_path) {
            RegistryKey rk = null;
            try {
                rk = regKey.OpenSubKey(RUN_REG_KEY, true);
                rk.SetValue(name, exe_path);
            }
            catch (Exception) {
                // throw up to caller
                throw;
            }
            finally {
                if (rk != null) rk.Close();
            }
        }
        public static bool exists(string name) {
            RegistryKey rk = null;
            try {
                rk = regKey.OpenSubKey(RUN_REG_KEY, false);
                // GetValue returns null when the name is absent. That is the only case reported as
                // false.
                object value = rk.GetValue(name);
                return value != null;
            }
            catch (Exception) {
                // throw up to caller
                throw;
            }
            finally {
                if (rk != null) rk.Close();
            }
        }
    }
}
