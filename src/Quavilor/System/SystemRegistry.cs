/*
 * Static helpers that read, write and delete registry values under HKEY_LOCAL_MACHINE, HKEY_USERS
 * and HKEY_CLASSES_ROOT. Each public method delegates to the private GetValue, SetValue,
 * DeleteSubKey or DeleteValue. These open the base key through OpenView and close every key they
 * open with using blocks. Errors in those helpers are logged and swallowed: a failed read yields
 * null, which the public getters turn into "" or 0, and failed writes or deletes report nothing to
 * the caller.
 */
using System;
using Microsoft.Win32;
using Quavilor.Diagnosis;

namespace Quavilor.System
{
    public class SystemRegistry
    {
        //get
        public static string GetLocalMachineString(string subKey, string valueName)
        {
            string rtVal = string.Empty;

            object objValueName = GetValue(RegistryHive.LocalMachine, subKey, valueName);
            if (objValueName != null)
            {
                rtVal = Convert.ToString(objValueName);
            }

            return rtVal;
        }

        public static void SetLocalMachineString(string subkey, string valueName, string value)
        {
            SetValue(RegistryHive.LocalMachine, subkey, valueName, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Returns 0 for a missing value. The conversion runs outside GetValue's try block, so a
        /// stored value that Convert.ToInt32 cannot handle throws to the caller. A REG_SZ of "12"
        /// converts to 12.
        /// </summary>
        public static int GetLocalMachineDWord(string subKey, string valueName)
        {
            int rtVal = 0;

            object objValueName = GetValue(RegistryHive.LocalMachine, subKey, valueName);
            if (objValueName != null)
            {
                rtVal = Convert.ToInt32(objValueName);
            }

            return rtVal;
        }

        public static Int64 GetLocalMachineQWord(string subKey, string valueName)
        {
            Int64 rtVal = 0;

            object objValueName = GetValue(RegistryHive.LocalMachine, subKey, valueName);
            if (objValueName != null)
            {
                rtVal = Convert.ToInt64(objValueName);
            }

            return rtVal;
        }

        public static void SetLocalMachineDWord(string subkey, string valueName, int value)
        {
            SetValue(RegistryHive.LocalMachine, subkey, valueName, value, RegistryValueKind.DWord);
        }

        public static void SetLocalMachineQWord(string subkey, string valueName, UInt64 value)
        {
            SetValue(RegistryHive.LocalMachine, subkey, valueName, value, RegistryValueKind.QWord);
        }

        /// <summary>
        /// RegistryKey.DeleteSubKey throws for a missing subkey or for one that has child keys.
        /// Either exception is only logged.
        /// </summary>
        public static void DeleteLocalMachineSubkey(string subKey)
        {
            SystemRegistry.DeleteSubKey(RegistryHive.LocalMachine, subKey);
        }

        /// <summary>
        /// A missing subkey is skipped silently. A missing value throws inside DeleteValue and is
        /// only logged.
        /// </summary>
        public static void DeleteLocalMachineValue(string subKey, string valueName)
        {
            DeleteValue(RegistryHive.LocalMachine, subKey, valueName);
        }

        ///////////////////////////////////////////////////////////////////////////////////////

        //get
        public static string GetUserString(string subkey, string valueName)
        {
            string rtVal = string.Empty;

            object objValueName = GetValue(RegistryHive.Users, subkey, valueName);
            if (objValueName != null)
            {
                rtVal = Convert.ToString(objValueName);
            }

            return rtVal;
        }

        public static void SetUserString(string subkey, string valueName, string value)
        {
            SetValue(RegistryHive.Users, subkey, valueName, value, RegistryValueKind.String);
        }

        ///////////////////////////////////////////////////////////////////////////////////////

        //get
        public static string GetClassString(string subkey, string valueName)
        {
            string rtVal = string.Empty;

            object objValueName = GetValue(RegistryHive.ClassesRoot, subkey, valueName);
            if (objValueName != null)
            {
                rtVal = Convert.ToString(objValueName);
            }

            return rtVal;
        }

        public static void SetClassString(string subkey, string valueName, string value)
        {
            SetValue(RegistryHive.ClassesRoot, subkey, valueName, value, RegistryValueKind.String);
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        private static RegistryKey OpenView(RegistryHive registryHive)
        {
            RegistryKey rtKey;

            if (Environment.Is64BitOperatingSystem)
            {
                rtKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
            }
            else
            {
                rtKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
            }

            return rtKey;
        }

        private static Object GetValue(RegistryHive registryHive, string subKey, string valueName)
        {
            Object rtVal = null;

            try
            {
                using (RegistryKey localView = OpenView(registryHive))
                {
                    // OpenSubKey opens the key read-only and returns null for a missing subkey,
                    // which leaves rtVal null.
                    using (RegistryKey sk = localView.OpenSubKey(subKey))
                    {
                        if (sk != null)
                        {
                            rtVal = sk.GetValue(valueName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "GetValue");
            }

            return rtVal;
        }

        private static void SetValue(RegistryHive registryHive, string subKey, string valueName, Object value, RegistryValueKind valueKind)
        {
            try
            {
                using (RegistryKey localView = OpenView(registryHive))
                {
                    // CreateSubKey opens the key writable and first creates any missing keys along
                    // the path.
                    using (RegistryKey sk = localView.CreateSubKey(subKey))
                    {
                        if (sk != null)
                        {
                            sk.SetValue(valueName, value, valueKind);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ETWLogger.Instance.WriteException(exception, "SetValue");
            }
        }

        private static void DeleteSubKey(RegistryHive registryHive, string subkey)
        {
            try
            {
                using (RegistryKey localView = SystemRegistry.OpenView(registryHive))
                {
                    localView.DeleteSubKey(subkey);
                }
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "DeleteSubKey");
            }
        }

        private static void DeleteValue(RegistryHive registryHive, string subkey, string valueName)
        {
            try
            {
                using (RegistryKey localView = SystemRegistry.OpenView(registryHive))
                using (RegistryKey sk = localView.OpenSubKey(subkey, true))
				{
					if (sk != null)
					{
						sk.DeleteValue(valueName);
					}
				}
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "DeleteValue");
            }
        }
    }
}
