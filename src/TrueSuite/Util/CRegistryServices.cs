/*
 * Wraps Microsoft.Win32 registry access to read and write string and DWORD values, create subkeys,
 * list subkey names and delete values. Each method picks a root hive by comparing an integer with
 * RegistryRootKeys. Reads handle local machine, current user and classes root, while writes,
 * subkey creation and deletion handle only local machine and current user. Each method catches
 * exceptions and logs the message through the instance's TSLogNet logger rather than rethrowing,
 * and returns a default value on failure. No registry handle is kept between calls, because each
 * opened subkey is disposed before its method returns.
 */
using System;

using System.Windows.Forms;
using System.Windows;
using System.ServiceModel;
using System.Diagnostics;
using Microsoft.Win32;

using TSLogAdapter;


namespace TrueSuite.Util
{
    public class CRegistryServices
    {
        #region Variable
        /// <summary>
        /// Created once per instance in the constructor and used by the methods for entry, exit and
        /// exception traces.
        /// </summary>
        private TSLogNet m_objLogger = null;
        #endregion

        #region Constructor
        public CRegistryServices()
        {
            #region Log4Net Initialize
            // A failure to create the logger is swallowed and leaves m_objLogger null, so
            // construction itself still succeeds.
            try
            {
                m_objLogger = new TSLogNet("TrueSuiteUpgrade");
            }
            catch (Exception)
            {
            }
            #endregion
        }
        #endregion

        #region Methods
        /// <summary>
        /// Keyname must be a full path that starts with the hive name, because Registry.SetValue
        /// takes the root from it. The key is created if it is missing, and the string is stored as
        /// REG_SZ. No hive restriction applies here, unlike the integer-root writers below.
        /// </summary>
        public void WriteRegistry(string Keyname,string Valuename, string value)
        {
            try
            {
                m_objLogger.Trace("Entering CRegistryServices::WriteRegistry()");
                Registry.SetValue(Keyname, Valuename, value);
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::WriteRegistry():",ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CRegistryServices::WriteRegistry()");
            }
        }

        /// <summary>
        /// iRootKey is compared against RegistryRootKeys values, and only the local machine, current
        /// user and classes root hives are handled. Any other number leaves value as the empty
        /// string. The out value stays empty whenever the key or the read is missing, so callers
        /// cannot tell "absent" from "stored empty".
        /// </summary>
        public void ReadRegistry(int iRootKey,string keyname,string valuename,out string value)
        {
            //Initialize the value
            value = "";
            try
            {
                m_objLogger.Trace("Entering CRegistryServices::ReadRegistry()");
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCR:
                        key1 = Registry.ClassesRoot;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                }
                // A using statement over a null reference is legal and skips Dispose, so an
                // unmatched root or a missing key reaches the null check with nothing to release.
                using (key2)
                if (key2 != null)
                {
                    // GetValue returns an object, so non-string data comes back as text: for
                    // example, a DWORD holding 5 yields "5".
                    value = key2.GetValue(valuename).ToString();
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::ReadRegistry():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CRegistryServices::ReadRegistry()");
            }
        }

        /// <summary>
        /// Opens keyname writable under local machine or current user, then opens or creates
        /// subkeyname beneath it. The parent must already exist, because OpenSubKey returns null
        /// for a missing key and then nothing is created.
        /// </summary>
        public void CreatRegistrySubKey(int iRootKey, string keyname, string subkeyname)
        {
            try
            {
                m_objLogger.Trace("Entering CRegistryServices::CreatRegistrySubKey()");
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        // The true argument opens the key writable; CreateSubKey on a key opened
                        // read-only throws UnauthorizedAccessException.
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                }
                using (key2)
                if (key2 != null)
                {
                    // CreateSubKey returns an open handle to the child, which is closed at once
                    // because only the child's existence is needed.
                    key2.CreateSubKey(subkeyname).Close();
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::CreatRegistrySubKey():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CRegistryServices::CreatRegistrySubKey()");
            }
        }

        /// <summary>
        /// Returns true only when the key opens and has at least one subkey. subkeynames stays null
        /// if the key could not be opened, and it holds an empty array, with a false result, when
        /// the key has no subkeys.
        /// </summary>
        public bool GetSubKeyNames(int iRootKey, string keyname, out string[] subkeynames)
        {
            bool bResult = false;
            subkeynames = null;
            try
            {
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCR:
                        key1 = Registry.ClassesRoot;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                }
                using (key2)
                if (key2 != null)
                {
                    subkeynames = key2.GetSubKeyNames();
                }

                if (subkeynames.Length != 0)
                {
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::GetSubKeyNames():", ex.Message);
            }
            return bResult;
        }

        /// <summary>
        /// Removes the value named valuename from keyname, not the key itself, under local machine
        /// or current user only. The single-argument DeleteValue throws when the value is absent,
        /// and the catch below logs that.
        /// </summary>
        public void DeleteRegistryKey(int iRootKey, string keyname, string valuename)
        {
            try
            {
                m_objLogger.Trace("Entering CRegistryServices::DeleteRegistryKey()");
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                }
                using (key2)
                if (key2 != null)
                {
                    key2.DeleteValue(valuename);
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::DeleteRegistryKey():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CRegistryServices::DeleteRegistryKey()");
            }
        }

        /// <summary>
        /// Finds valuename by lowercasing and comparing it with every value name on the key, so
        /// "Path" matches a stored "PATH". Returns the empty string when the root is unhandled, the
        /// key is missing or holds no values, no name matches, or the cast below fails.
        /// </summary>
        public string GetValue(int iRootKey, string keyname, string valuename)
        {
            string keyvalue = "";
            try
            {
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCR:
                        key1 = Registry.ClassesRoot;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                }
                using (key2)
                if (key2 != null && key2.ValueCount > 0)
                {
                    string[] regvalues = key2.GetValueNames();
                    foreach (string regvalue in regvalues)
                    {
                        if (regvalue.ToLower() == valuename.ToLower())
                        {
                            // The direct cast needs string data (REG_SZ or REG_EXPAND_SZ); a DWORD
                            // here throws InvalidCastException, which is caught, and keyvalue
                            // stays empty.
                            keyvalue = (string)key2.GetValue(regvalue);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::GetValue():", ex.Message);
            }
            return keyvalue;
        }

        /// <summary>
        /// Writes keyvalue as REG_SZ into an existing key, opened writable under local machine or
        /// current user. A missing key or any other root skips the write, and only the entry and
        /// exit traces are logged.
        /// </summary>
        public void SetValue(int iRootKey, string keyname, string keyvaluename, string keyvalue)
        {
            try
            {
                m_objLogger.Trace("Entering CRegistryServices::SetValue()");
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                }
                using (key2)
                if (key2 != null)
                {
                    key2.SetValue(keyvaluename, keyvalue, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::SetValue():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CRegistryServices::SetValue()");
            }
        }

        /// <summary>
        /// Uses the same case-insensitive name search as the string overload but returns an int.
        /// The result is -1 when the root, key or name is not found, so a stored -1 reads the same
        /// as an absent value.
        /// </summary>
        public int GetValue(int iRootKey, string keyname, string valuename, RegistryValueKind valueKind)
        {
            int keyvalue = -1;
            try
            {
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                    case (int)RegistryRootKeys.HKCR:
                        key1 = Registry.ClassesRoot;
                        key2 = key1.OpenSubKey(keyname);
                        break;
                }
                using (key2)
                if (key2 != null && key2.ValueCount > 0)
                {
                    string[] regvalues = key2.GetValueNames();
                    foreach (string regvalue in regvalues)
                    {
                        if (regvalue.ToLower() == valuename.ToLower())
                        {
                            // The unboxing cast succeeds only for stored 32-bit integer data;
                            // string or QWORD data throws, and the catch leaves the result at -1.
                            keyvalue = (int)key2.GetValue(regvalue, RegistryValueKind.DWord);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::GetValue():", ex.Message);
            }
            return keyvalue;
        }

        /// <summary>
        /// Writes keyvalue as REG_DWORD under the same rules as the string SetValue: the key must
        /// already exist, under local machine or current user.
        /// </summary>
        public void SetValue(int iRootKey, string keyname, string keyvaluename, int keyvalue)
        {
            try
            {
                m_objLogger.Trace("Entering CRegistryServices::SetValue()");
                RegistryKey key1 = null;
                RegistryKey key2 = null;
                switch (iRootKey)
                {
                    case (int)RegistryRootKeys.HKLM:
                        key1 = Registry.LocalMachine;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                    case (int)RegistryRootKeys.HKCU:
                        key1 = Registry.CurrentUser;
                        key2 = key1.OpenSubKey(keyname, true);
                        break;
                }
                using (key2)
                if (key2 != null)
                {
                    key2.SetValue(keyvaluename, keyvalue, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CRegistryServices::SetValue():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CRegistryServices::SetValue()");
            }
        }
        #endregion
    }
}
