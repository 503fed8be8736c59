using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zenleren.BraraRio.Installer.Library.Properties;
using Zenleren.BraraRio.Installer.Library.Support;
using Microsoft.Win32;

namespace Zenleren.BraraRio.Installer.Library
{
    // <summary>
    // Helper class to handle registry information.
    // </summary>
    public class RegistryHelper
    {
        // <summary>
        // Logger component.
        // </summary>
        private Logger _logger = Logger.GetInstance();

        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
           public int nLength = 0;
           public IntPtr lpSecurityDescriptor = IntPtr.Zero;
           public int bInheritHandle = 0;
        }
        [Flags] 
        public enum RegOption {
           NonVolatile = 0x0, 
           Volatile = 0x1, 
           CreateLink = 0x2, 
           BackupRestore = 0x4, 
           OpenLink = 0x8 
        }
        [Flags] 
        public enum RegSAM {
            QueryValue = 0x0001, 
            SetValue = 0x0002, 
            CreateSubKey = 0x0004, 
            EnumerateSubKeys = 0x0008, 
            Notify = 0x0010, 
            CreateLink = 0x0020, 
            WOW64_32Key = 0x0200, 
            WOW64_64Key = 0x0100, 
            WOW64_Res = 0x0300,
            Read = 131097,
            Write = 131078,
            Execute = 131097,
            AllAccess = 983103
        }
        public enum RegResult {
            CreatedNewKey = 0x00000001, 
            OpenedExistingKey = 0x00000002 
        }

        private const string Keypath = "Software\\ZenleRen\\BraraRio\\InstallInfo\\";

        private static readonly string DEFAULT_INSTALLATION_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", ""), Settings.Default.InstallationFolder);

        private static readonly string DEFAULT_ZENLEREN_INSTALL_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "ZenleRen\\Installer");

        private static readonly string DEFAULT_UPDMGR_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles).Replace(" (x86)", ""), "ZenleRen\\UPDMGR");

        private static readonly string DEFAULT_ProgramData_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Settings.Default.InstallationFolder);

        private static readonly string DEFAULT_LocalApplicationData_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Settings.Default.InstallationFolder);

        private static readonly string DEFAULT_PBINSTALLATION_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", ""), Settings.Default.PBInstallationFolder);

        private static readonly string DEFAULT_COMMAND_NAME = "mcinst.exe";

        private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));

        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));

        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));

        private static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));

        private static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((int)0x80000004));

        private static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005));

        private static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((int)0x80000006));

        private const string HkeyLocalMachine = "HKEY_LOCAL_MACHINE";

        private const string BACKEND_ENV = "env";

        // registry function
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr hKey, [In] string lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(IntPtr hKey, [In] string lpValueName, IntPtr lpReserved, out int lpType, [Out] Byte[] lpData, ref Int32 lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, int Reserved, RegistryValueKind dwType, IntPtr lpData, int cbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteKey(IntPtr hKey, String lpSubKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(RegistryHive hKey, String lpSubKey, int Reserved, String lpClass, RegOption dwOptions, RegSAM samDesired, SECURITY_ATTRIBUTES lpSecurityAttributes, out IntPtr phkResult, out RegResult lpdwDisposition);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        // Registry Value Types
        private const int KEY_READ = 0x20019;

        private const int KEY_WRITE = 0x20006;

        private const int KEY_QUERY_VALUE = 0x0001;

        private const int KEY_SET_VALUE = 0x0002;

        private const int KEY_WOW64_64KEY = 0x0100;

        private const int KEY_WOW64_32KEY = 0x0200;

        private const int REG_NONE = 0;

        private const int REG_SZ = 1;

        private const int REG_EXPAND_SZ = 2;

        private const int REG_BINARY = 3;

        private const int REG_DWORD = 4;

        private const int REG_DWORD_BIG_ENDIAN = 5;

        private const int REG_LINK = 6;

        private const int REG_MULTI_SZ = 7;

        private const int REG_RESOURCE_LIST = 8;

        private const int REG_FULL_RESOURCE_DESCRIPTOR = 9;

        private const int REG_RESOURCE_REQUIREMENTS_LIST = 10;

        private const int REG_QWORD = 11;

        // <summary>
        // Singleton instance.
        // </summary>
        private static readonly RegistryHelper Instance = new RegistryHelper();

        // <summary>
        // Retrieves the Singleton instance of RegistryHelper.
        // </summary>
        // <returns>The Singleton instance of RegistryHelper.</returns>
        public static RegistryHelper GetInstance()
        {
            return Instance;
        }

        // <summary>
        // Reads a 32/64-bit registry value from the HKLM hive. 
        // </summary>
        // <param name="keyPath">Path to the registry key to read.</param>
        // <param name="value">Name of the registry value to read.</param>
        // <param name="defaultValue">The value sent back if there is an error.</param>
        // <param name="is32Bits">Indicates whether the value to read is 32 bits.</param>
        // <returns>The registry value read.</returns>
        public object GetRegValue(string keyPath, string value, object defaultValue, bool is32Bits = false)
        {
            int err = 0;
            int dwType = 0;
            int dwBufferSize = 0;
            // Initial buffer is 0xfde8 = 65000 bytes; most values fit on the first query, larger
            // ones grow the buffer in the loop below.
            dwBufferSize = 0xfde8;  // Length of Buffer
            int cbData = dwBufferSize;
            byte[] lpData = new byte[dwBufferSize];

            IntPtr lhwnd = IntPtr.Zero;

            try
            {
                // open the key
                if (is32Bits)
                {
                    // READ AND NOTIFY MASK FOR HKLM
                    if ((err = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                            0, KEY_READ + KEY_WOW64_32KEY, out lhwnd)) != 0)
                    {
                        throw new Win32Exception(err);
                    }
                }
                else
                {
                    // READ AND NOTIFY MASK FOR HKLM
                    if ((err = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                            0, KEY_READ + KEY_WOW64_64KEY, out lhwnd)) != 0)
                    {
                        throw new Win32Exception(err);
                    }
                }

                // 234 is ERROR_MORE_DATA. The buffer doubles on each retry (65000, 130000, 260000
                // ...) and cbData is reset to the new size, because the failed call overwrote it
                // with the size the value needs.
                while ((err = RegQueryValueEx(lhwnd, value, IntPtr.Zero, out dwType, lpData, ref cbData)) == 234)
                {
                    dwBufferSize *= 2;
                    cbData = dwBufferSize;
                    lpData = new byte[dwBufferSize];
                }

                // 2 is ERROR_FILE_NOT_FOUND, meaning the value name is absent in an existing key;
                // this returns the default without logging, unlike other errors.
                if (err == 2)
                {
                    return defaultValue;
                }

                if (err != 0)
                {
                    throw new Win32Exception(err);
                }

                // The returned object type depends on the stored type: byte[] for REG_NONE and
                // REG_BINARY, int for DWORD, long for QWORD, string for SZ and EXPAND_SZ, and
                // string[] for MULTI_SZ. Callers cast the result, so a type mismatch shows up as
                // an InvalidCastException at the caller.
                switch (dwType)
                {
                    case REG_NONE:
                    case REG_BINARY:
                        // Only the first cbData bytes, the ones read, are returned.
                        Array.Resize(ref lpData, cbData);
                        return lpData;

                    case REG_DWORD:
                        // Little-endian assembly of the four DWORD bytes. For example, bytes 01 02
                        // 00 00 give 0x0201 = 513.
                        return lpData[0] | (lpData[1] << 8) | (lpData[2] << 16) | (lpData[3] << 24);

                    case REG_DWORD_BIG_ENDIAN:
                        // The same four bytes read in reverse order. For example, bytes 00 00 02
                        // 01 give 0x0201 = 513.
                        return lpData[3] | (lpData[2] << 8) | (lpData[1] << 16) | (lpData[0] << 24);

                    case REG_QWORD:
                        unchecked
                        {
                            // Each half is built as uint so that a set top bit does not
                            // sign-extend when it is widened to long; the low half is ORed in
                            // unshifted.
                            uint valLo = (uint)lpData[0] | ((uint)lpData[1] << 8) | ((uint)lpData[2] << 16) | ((uint)lpData[3] << 24);
                            uint valHi = (uint)lpData[4] | ((uint)lpData[5] << 8) | ((uint)lpData[6] << 16) | ((uint)lpData[7] << 24);
                            return ((long)valHi << 32) | valLo;
                        }

                    case REG_SZ:
                        // We are dealing with UTF-16 strings here, not simple char * c-style strings
                        return Encoding.Unicode.GetString(lpData, 0, cbData - 2);

                    case REG_EXPAND_SZ:

                        // We are dealing with UTF-16 strings here, not simple char * c-style strings
                        return Environment.ExpandEnvironmentVariables(Encoding.Unicode.GetString(lpData, 0, cbData - 2));

                    case REG_MULTI_SZ:

                        // We are dealing with UTF-16 strings here, not simple char * c-style strings
                        List<string> stringList = new List<string>();
                        string wholeString = Encoding.Unicode.GetString(lpData, 0, cbData);
                        int strStart = 0;

                        // Look for the terminating 0 or return an empty list
                        int strEnd = wholeString.IndexOf('\0', strStart);
                        // The loop stops at the first empty entry or at the end of the data. The
                        // final double-null therefore ends the list, and an empty first string
                        // gives an empty array.
                        while (strEnd > strStart)
                        {
                            stringList.Add(wholeString.Substring(strStart, strEnd - strStart));
                            strStart = strEnd + 1;
                            strEnd = wholeString.IndexOf('\0', strStart);
                        }
                        return stringList.ToArray();
                   
                    default:
                        // Any other type, such as REG_LINK or the resource lists, is reported as
                        // an error and answered with the default value.
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetRegValue - EXCEPTION: "+ ex.Message);
                // Every failure, including open errors and unsupported types, is logged and
                // returns defaultValue instead of throwing.
                return defaultValue;
            }
            finally
            {
                // The handle is closed only when the open produced one, on every exit path
                // including the early return for a missing value.
                if (lhwnd != IntPtr.Zero)
                {
                    RegCloseKey(lhwnd);
                }
            }
        }

        // <summary>
        // Reads a 32/64-bit registry value from the HKLM hive. 
        // </summary>
        // <param name="keyPath">Path to the registry key to read.</param>
        // <param name="value">Name of the registry value to read.</param>
        // <param name="is32Bits">Indicates whether the value to read is 32 bits.</param>
        // <returns>The registry value read.</returns>
        public object GetRegValue(string keyPath, string value, bool is32Bits = false)
        {
            // A missing or unreadable value comes back as null, so callers must null-check before
            // casting.
            return GetRegValue(keyPath, value, null, is32Bits);
        }

        // <summary>
        // Writes a 32/64-bit registry value to the HKLM hive. 
        // </summary>
        // <param name="keyPath">Path to the registry key to write.</param>
        // <param name="valName">Name of the registry value to write.</param>
        // <param name="value">Value to write.</param>
        // <param name="type">Type of the value the value to write.</param>
        // <param name="is32Bits">Indicates whether the value to write is 32 bits.</param>
        // <returns>If the registry was written successfully.</returns>
        public bool SetRegValue(string keyPath, string valName, object value, RegistryValueKind type, bool is32Bits = false)
        {
            IntPtr lhwnd = IntPtr.Zero;
            try
            {
                int err;

                // open the key
                if (is32Bits)
                {
                    // The key must already exist; it is opened, not created. Use CreateRegKey
                    // first for new paths.
                    err = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                            0, KEY_WRITE + KEY_WOW64_32KEY, out lhwnd);
                }
                else
                {
                    err = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                            0, KEY_WRITE + KEY_WOW64_64KEY, out lhwnd);
                }

                if (err == 0)
                {
                    int len = 0;
                    IntPtr data = IntPtr.Zero;

                    switch (type)
                    {
                    case RegistryValueKind.String:
                            // The string is marshalled as ANSI and written with length Length + 1,
                            // which counts the terminator. That length matches the byte count only
                            // while every character encodes as a single ANSI byte. RegSetValueEx
                            // is declared with an LPStr value name, so this call resolves to its
                            // ANSI entry point.
                            len = ((string)value).Length + 1;
                            data = Marshal.StringToHGlobalAnsi((string)value);
                            break;
                    case RegistryValueKind.DWord:
                            // A DWORD is 4 bytes and a QWORD 8, written in native byte order,
                            // which is little-endian on Windows.
                            len = Marshal.SizeOf(typeof(Int32));
                            data = Marshal.AllocHGlobal(len);
                            Marshal.WriteInt32(data, (int)value);
                            break;
                    case RegistryValueKind.QWord:
                            len = Marshal.SizeOf(typeof(Int64));
                            data = Marshal.AllocHGlobal(len);
                            Marshal.WriteInt64(data, (Int64)value);
                            break;
                    }

                    // The value type is passed through from the caller unchanged, so it must match
                    // the encoding chosen in the switch above.
                    err = RegSetValueEx(lhwnd, valName, 0, type, data, len);
                    Marshal.FreeHGlobal(data);

                    if (err != 0)
                    {
                        // This logs both the return code and GetLastWin32Error; the return code is
                        // the meaningful error for registry APIs.
                        _logger.Error("RegistryHelper::SetRegValue - Error writing value to '" + keyPath + '\\' + valName + ": 0x" + Marshal.GetLastWin32Error().ToString("x") + ", return code: " + err);
                        return false;
                    }
                }
                else
                {
                    _logger.Error("RegistryHelper::SetRegValue - Error opening registry key HKLM\\" + keyPath + ": " + Marshal.GetLastWin32Error().ToString("x") + ", return code: " + err);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ERROR setting reg:" + ex.Message);
                return false;
            }
            finally
            {
                if (lhwnd != IntPtr.Zero)
                {
                    RegCloseKey(lhwnd);
                }
            }
            // true is reached only after a successful write; open and write failures and exceptions
            // return false earlier.
            return true;
        }

        // <summary>
        // Creates a registry key based on the path passed in.
        // </summary>
        // <param name="regKeyName">HKLM registry key path.</param>
        // <param name="is32Bits">Indicates if the registry is 32 bits</param>
        // <returns>True if the key was created, false otherwise.</returns>
        public bool CreateRegKey(string regKeyName, bool is32Bits = false)
        {
            IntPtr regKeyValue = IntPtr.Zero;
            int retCode = 0;
            RegResult regResult = 0;
            bool result = false;
            // The default attributes carry a null security descriptor, so the new key gets default
            // security.
            SECURITY_ATTRIBUTES regAttribute = new SECURITY_ATTRIBUTES();

            _logger.Info("CreateRegKey - regkey:" + regKeyName + " - is32bits:" + is32Bits);

            try
            {
                if (is32Bits)
                {
                    retCode = RegCreateKeyEx(RegistryHive.LocalMachine, regKeyName, 0, string.Empty, RegOption.NonVolatile, RegSAM.WOW64_32Key | RegSAM.Write, regAttribute, out regKeyValue, out   regResult);
                }
                else
                {
                    retCode = RegCreateKeyEx(RegistryHive.LocalMachine, regKeyName, 0, string.Empty, RegOption.NonVolatile, RegSAM.WOW64_64Key | RegSAM.Write, regAttribute, out regKeyValue, out regResult);
                }

                if (retCode == 0)
                {
                    // Only existence matters here, so the handle is closed at once.
                    RegCloseKey(regKeyValue);
                    result = true;
                }
                else
                {
                    _logger.Error("CreateRegKey - error creating registry:" + retCode);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("CreateRegKey:" + ex.Message);
            }

            return result;
        }

        // <summary>
        // Deletes a registry key based on the path passed in.
        // </summary>
        // <param name="keyPath">Path to the key from HKLM.</param>
        // <param name="keyName">Path to the key name.</param>
        // <param name="is32Bits">Indicates if the key is 32 bits.</param>
        // <returns>True if the key was delete, false otherwise.</returns>
        public bool DeleteRegValue(string keyPath, string keyName, bool is32Bits = false)
        {
            IntPtr regKeyValue;
            int retCode;
            bool result = false;

            _logger.Info("DeleteRegValue - regkey:" + keyPath + " - " + keyName + " - is32bits:" + is32Bits);

            try
            {
                if (is32Bits)
                {
                    retCode = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                            0, KEY_WRITE + KEY_WOW64_32KEY, out regKeyValue);
                }
                else
                {
                    retCode = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                            0, KEY_WRITE + KEY_WOW64_64KEY, out regKeyValue);
                }

                if (retCode == 0)
                {
                    retCode = RegDeleteKey(regKeyValue, keyName);
                    RegCloseKey(regKeyValue);
                    if (retCode == 0)
                    {
                        result = true;
                    }
                    else
                    {
                        _logger.Error("DeleteRegValue - error deleting registry:" + retCode);
                    }
                }
                else
                {
                    _logger.Error("DeleteRegValue - error opening registry:" + retCode);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("DeleteRegValue:" + ex.Message);
            }

            return result;
        }

        // <summary>
        // This method is to write the parameters into the registry.
        // </summary>
        // <param name="paramsCollection">Collection of parameters that need to be written into the registry.</param>
        public static void WriteConfigurationParamsIntoTheRegistry(NameValueCollection paramsCollection)
        {
            RegistryHelper registryHelper = GetInstance();

            const bool is32Bits = false;

            // All parameters go to the 64-bit view of HKLM. Optional values are written only when
            // non-empty, so stale values from an earlier run stay in place when a parameter is
            // missing.
            if (registryHelper.CreateRegKey(@"SOFTWARE\ZenleRen\BraraRio\Params", is32Bits))
            {
                if (!string.IsNullOrEmpty(paramsCollection["HnC"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "HnC", paramsCollection["HnC"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["branding_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "BrandingId", paramsCollection["branding_id"], RegistryValueKind.String, is32Bits);
                }

                // Affiliate id will be always added, even when empty.
                registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "AffId", paramsCollection["affiliate_id"], RegistryValueKind.String, is32Bits);

                if (!string.IsNullOrEmpty(paramsCollection["provision_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "ProvisionId", paramsCollection["provision_id"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["campaign_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "CampaignId", paramsCollection["campaign_id"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["distinct_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "DistinctId", paramsCollection["distinct_id"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["p"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "p", paramsCollection["p"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["promo_code"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "PromoCode", paramsCollection["promo_code"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["product_key"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "product_key", paramsCollection["product_key"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["install_source"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "installsource", paramsCollection["install_source"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["enroll_source"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "enrollsource", paramsCollection["enroll_source"], RegistryValueKind.String, is32Bits);
                }
                
                if (!string.IsNullOrEmpty(paramsCollection[BACKEND_ENV]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", BACKEND_ENV, paramsCollection[BACKEND_ENV], RegistryValueKind.String, is32Bits);
                }
                
            }

            // distinct_id, p and affiliate_id are also mirrored at the product root under
            // different names: InstallId, NetworkId and AffiliateId.
            if (registryHelper.CreateRegKey(@"SOFTWARE\ZenleRen\BraraRio", is32Bits))
            {
                if (!string.IsNullOrEmpty(paramsCollection["distinct_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio", "InstallId", paramsCollection["distinct_id"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["p"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio", "NetworkId", paramsCollection["p"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["affiliate_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio", "AffiliateId", paramsCollection["affiliate_id"], RegistryValueKind.String, is32Bits);
                }
            }
        }

        // <summary>
        // This method is to write the pre-install parameters into the registry.
        // </summary>
        // <param name="paramsCollection">Collection of parameters that need to be written into the registry.</param>
        public static void WriteConfigurationPreInstallIntoTheRegistry(NameValueCollection paramsCollection)
        {
            const bool is32Bits = false;

            RegistryHelper registryHelper = GetInstance();

            // This is a smaller subset of the Params values, kept under PreInstall.
            if (registryHelper.CreateRegKey(@"SOFTWARE\ZenleRen\BraraRio\PreInstall", is32Bits))
            {
                // Affiliate id will be always added, even when empty.
                registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\PreInstall", "AffId", paramsCollection["affiliate_id"], RegistryValueKind.String, is32Bits);

                if (!string.IsNullOrEmpty(paramsCollection["distinct_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\PreInstall", "DistinctId", paramsCollection["distinct_id"], RegistryValueKind.String, is32Bits);
                }

                if (!string.IsNullOrEmpty(paramsCollection["campaign_id"]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\PreInstall", "CampaignId", paramsCollection["campaign_id"], RegistryValueKind.String, is32Bits);
                }
                
                if (!string.IsNullOrEmpty(paramsCollection[BACKEND_ENV]))
                {
                    registryHelper.SetRegValue(@"SOFTWARE\ZenleRen\BraraRio\PreInstall", BACKEND_ENV, paramsCollection[BACKEND_ENV], RegistryValueKind.String, is32Bits);
                }
            }

        }

        // <summary>
        // Reads the registry version in the installer.
        // </summary>
        // <returns>The version read.</returns>
        public string GetAppVersionValue()
        {
            string versionNumber;

            try
            {
                string registryKeyPath = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistryInstallInfoSubPath;
                // This reads the 64-bit view. A missing value yields null, not "0.0.0"; the
                // fallback applies only when the cast throws.
                versionNumber = (string)this.GetRegValue(registryKeyPath, "InstalledVersion");
            }
            catch (Exception ex)
            {
                versionNumber = "0.0.0";
                _logger.Error("RegistryHelper::GetAppVersionValue::Exception received: " + ex.Message);
            }

            return versionNumber;
        }

        // <summary>
        // Reads the registry installation path of YAP.
        // </summary>
        // <returns>The registry value read indicating YAP's installation path.</returns>
        public string GetInstallationPath()
        {
            string installationPath;

            try
            {
                string registryKeyPath = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistryInstallInfoSubPath;
                installationPath = (string)this.GetRegValue(registryKeyPath, Settings.Default.InstallDirKey);

                if (string.IsNullOrEmpty(installationPath))
                {
                    // Both null and an empty string fall back to the Program Files default.
                    installationPath = RegistryHelper.DEFAULT_INSTALLATION_PATH;
                }
            }
            catch (Exception ex)
            {
                installationPath = RegistryHelper.DEFAULT_INSTALLATION_PATH;
                _logger.Error("RegistryHelper::GetInstallationPath::Exception received: " + ex.Message);
            }

            return installationPath;
        }

        // <summary>
        // Reads the registry installation path of ZenleRen.
        // </summary>
        // <returns>The registry value read indicating ZenleRen's installation path.</returns>
        public string GetZenleRenInstallationPath()
        {
            string installationPath = string.Empty;
            try
            {
                this._logger.Info("RegistryHelper::GetZenleRenInstallationPath::Entering...");

                string registryKeyPath = "SOFTWARE\\ZenleRen\\McInst\\InstallSettings";
                // This reads the 32-bit view, where the value may hold the full path to mcinst.exe
                // instead of a folder.
                installationPath = (string)this.GetRegValue(registryKeyPath, "Install Dir", true);
                if (string.IsNullOrEmpty(installationPath))
                {
                    _logger.Debug("RegistryHelper::GetZenleRenInstallationPath::Path empty");
                    installationPath = DEFAULT_ZENLEREN_INSTALL_PATH;
                    _logger.Debug("RegistryHelper::GetZenleRenInstallationPath::Path Default Path");

                }
                else
                {
                    // If install dir is pointing to mcinst.exe
                    // Check if the install dir value is string and then try to parse out mcinst.exe
                    // Instead of having the exception mechanism each time of searching for the right exe
                    // we strip off mcinst.exe string and combine with our given log path
                    // e.g. :
                    //<INSTALLDIR>
                    //<REGVALUE=C:\Program Files (x86)\ZenleRen\Install\mcinst.exe></REGVALUE>
                    //</INSTALLDIR>
                    string s2Out = Regex.Replace(installationPath, RegistryHelper.DEFAULT_COMMAND_NAME, String.Empty, RegexOptions.IgnoreCase);

                    if (installationPath.Length > s2Out.Length)
                    {
                        // When something was removed, the last character, assumed to be the
                        // separator before the file name, is dropped too. For example,
                        // "C:\X\Install\mcinst.exe" becomes "C:\X\Install".
                        installationPath = s2Out.Substring(0, s2Out.Length - 1);
                    }

                    _logger.Debug("RegistryHelper::GetZenleRenInstallationPath::Path read: " + installationPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("RegistryHelper::GetZenleRenInstallationPath::Exception received: " + ex.Message);
                installationPath = DEFAULT_ZENLEREN_INSTALL_PATH;
            }

            return installationPath;
        }

        // <summary>
        // Reads the registry installation path of Password Bridge.
        // </summary>
        // <returns>The registry value read indicating PB's installation path.</returns>
        public string GetPBInstallationPath()
        {
            string installationPath = string.Empty;

            try
            {
                this._logger.Info("RegistryHelper::GetPBInstallationPath::Entering...");
                string registryKeyPath = Keypath;
                // The default is passed into the read so that both a missing value and a read
                // error produce the default path; the empty check also covers an empty stored
                // string.
                installationPath = (string)this.GetRegValue(registryKeyPath, "PBInstallDir", RegistryHelper.DEFAULT_PBINSTALLATION_PATH);

                if (string.IsNullOrEmpty(installationPath))
                {
                    _logger.Debug("RegistryHelper::GetPBInstallationPath::Path empty");
                    installationPath = RegistryHelper.DEFAULT_PBINSTALLATION_PATH;
                    _logger.Debug("RegistryHelper::GetPBInstallationPath::Path Default Path");
                }
            }
            catch (Exception ex)
            {
                installationPath = RegistryHelper.DEFAULT_PBINSTALLATION_PATH;
                _logger.Error("RegistryHelper::GetPBInstallationPath::Exception received: " + ex.Message);
            }

            return installationPath;
        }

        // <summary>
        // Checks whether the specified key path exists under the hive specified and creates the key if it doesn't exist.
        // If it exists true gets returned, if it doesn't and can be created in the hive, the key gets created and true gets returned. false otherwise i.e. the key doesn't exist and can be created under the specified hive
        // </summary>
        // <param name="hive">Hive path</param>
        // <param name="keyPath">Path to the key from HKLM</param>
        // <param name="created">out parameter indicating whether the specified key got created</param>
        // <returns>True if the key exists and was created, false otherwise.</returns>
        public static bool CreateKeyIfNotExists(RegistryKey hive, String keyPath, out bool created)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            bool result = false;

            created = false;

            try
            {
                RegistryKey regKey = hive.OpenSubKey(keyPath);
                if (regKey == null)
                {
                    regKey = hive.CreateSubKey(keyPath);
                    created = true;
                }

                result = regKey != null;

                // If CreateSubKey returned null, this line throws and the catch returns false.
                regKey.Close();
                regKey.Dispose();
            }
            catch (Exception)
            {
            }

            return result;
        }

        // <summary>
        // Reads a registry value as a string from the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <param name="keyName">Key value name</param>
        // <returns>Registry value read as a string. Null in case of errors.</returns>
        public static String ReadRegistryStringValue(RegistryKey hive, String keyPath, String keyName)
        {
            Object obj = ReadRegistryValue(hive, keyPath, keyName);

            if (obj == null)
            {
                return null;
            }

            return obj.ToString();
        }

        // <summary>
        // Reads a registry value from the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <param name="keyName">Key value name</param>
        // <returns>Registry value read. Null in case of errors.</returns>
        public static Object ReadRegistryValue(RegistryKey hive, String keyPath, String keyName)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            if (keyName == null)
            {
                throw new ArgumentNullException("keyName");
            }

            List<string> keyValueNames = new List<string> { keyName };
            // A missing key or a swallowed error leaves the dictionary empty, so TryGetValue
            // leaves obj null.
            Dictionary<string, object> result = ReadRegistryValues(hive, keyPath, keyValueNames);
            object obj = null;
            result.TryGetValue(keyName, out obj);
            return obj;
        }

        // <summary>
        // Reads a registry list of values from the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <param name="keyValueNames">List of key value names</param>
        // <returns>Registry values read. Empty in case of errors.</returns>
        public static Dictionary<string, object> ReadRegistryValues(RegistryKey hive, String keyPath, List<string> keyValueNames)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            Dictionary<string, object> keyValues = new Dictionary<string, object>();

            try
            {
                RegistryKey regKey = hive.OpenSubKey(keyPath);

                if (regKey != null)
                {
                    foreach (string keyValueName in keyValueNames)
                    {
                        object val = ReadRegistryValue(regKey, keyValueName);

                        if (keyValues.ContainsKey(keyValueName))
                        {
                            keyValues[keyValueName] = val;
                        }
                        else
                        {
                            keyValues.Add(keyValueName, val);
                        }
                    }

                    regKey.Close();
                }
            }
            catch (Exception)
            {
            }

            return keyValues;
        }

        // <summary>
        // Reads a value from the specified key.
        // </summary>
        // <param name="regKey">Registry key to read from.</param>
        // <param name="keyName">Key value name</param>
        // <returns>Registry value read. Null in case of errors.</returns>
        private static object ReadRegistryValue(RegistryKey regKey, String keyName)
        {
            return regKey.GetValue(keyName);
        }
        
        // <summary>
        // Writes a registry value under the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <param name="key">Key value name</param>
        // <param name="value">Value to write</param>
        // <returns>True if the value was written, false otherwise.</returns>
        public static bool WriteRegistryValue(RegistryKey hive, String keyPath, String key, Object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            Dictionary<string, object> keyValues = new Dictionary<string, object>();

            keyValues.Add(key, value);

            return WriteRegistryValues(hive, keyPath, keyValues);
        }

        // <summary>
        // Writes a collection of registry values under the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <param name="keyValues">Collection of key&values to write</param>
        // <returns>True if the value was written, false otherwise.</returns>
        public static bool WriteRegistryValues(RegistryKey hive, String keyPath, Dictionary<string, object> keyValues)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            bool result = false;

            try
            {
                RegistryKey regKey = hive.OpenSubKey(keyPath, true);

                // The key is not created here; a missing key returns false. A boxed long is forced
                // to QWord, while other types use the type inference of RegistryKey.SetValue.
                if (regKey != null)
                {
                    foreach (KeyValuePair<string, object> kvPair in keyValues)
                    {
                        if (kvPair.Value is Int64? || kvPair.Value is Int64)
                        {
                            regKey.SetValue(kvPair.Key, kvPair.Value, RegistryValueKind.QWord);
                        }
                        else
                        {
                            regKey.SetValue(kvPair.Key, kvPair.Value);
                        }
                    }

                    regKey.Close();
                    // true is set only after every pair was written; an exception part-way through
                    // leaves the earlier writes in place and returns false.
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        // <summary>
        // Removes a registry value from the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <param name="keyName">Key value name.</param>
        public static void RemoveRegistryKeyValue(RegistryKey hive, String keyPath, String keyName)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            if (keyName == null)
            {
                throw new ArgumentNullException("keyName");
            }

            try
            {
                RegistryKey regKey = hive.OpenSubKey(keyPath, true);

                if (regKey != null)
                {
                        // DeleteValue throws when the value is missing; that case, like every
                        // other error, is silently ignored.
                        regKey.DeleteValue(keyName);
                        regKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        // <summary>
        // Removes the registry key at the specified full path.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        public static void RemoveRegistryKey(RegistryKey hive, String keyPath)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            try
            {
                // Passing false means a missing key is not an error. A key that still has subkeys
                // makes the call throw, and that is swallowed.
                hive.DeleteSubKey(keyPath, false);
            }
            catch (Exception)
            {
            }
        }

        // <summary>
        // Removes all subkeys from a registry key from the specified full path to the key.
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        public static void DeleteAllSubsKeys(RegistryKey hive, String keyPath)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }

            try
            {
                RegistryKey regKey = hive.OpenSubKey(keyPath, true);

                if (regKey != null)
                {
                    // Only the children are removed; the key itself and its own values remain.
                    foreach (string subKey in regKey.GetSubKeyNames())
                    {
                        regKey.DeleteSubKeyTree(subKey, false);
                    }
                    regKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        // <summary>
        // Gets current Windows version
        // </summary>
        // <returns>The current version read.</returns>
        public string GetCurrentWindowsVersion()
        {
            string currentVersion = string.Empty;
            int default_version = 0;
            // CurrentMajorVersionNumber exists only on newer Windows. A default of 0 means it is
            // absent, so the code falls back to the CurrentVersion string, such as "6.1".
            int majorVersion = (int)this.GetRegValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber", default_version);

            if (majorVersion != default_version)
            {
                int minorVersion = (int)this.GetRegValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber", default_version);
                // For example, major 10 and minor 0 give "10.0".
                currentVersion = majorVersion + "." + minorVersion;
            }
            else
            {
                currentVersion = (string)this.GetRegValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion");
            }

            return currentVersion;
        }

        // <summary>
        // Gets the InstallId from the registry value and returns it.
        // </summary>
        // <returns>The InstallId</returns>
        public string GetInstallId()
        {
            string installid = string.Empty;

            try
            {
                this._logger.Info("RegistryHelper::GetInstallId::Entering...");

                installid = (string)this.GetRegValue("SOFTWARE\\ZenleRen\\BraraRio", "InstallId");
            }
            catch (Exception ex)
            {
                _logger.Error("RegistryHelper::GetInstallId::Exception received: " + ex.Message);
            }

            this._logger.Debug("RegistryHelper::GetInstallId returns: " + installid);
            return installid;
        }

        // <summary>
        // Gets current Windows build
        // </summary>
        // <returns>The current build read.</returns>
        public string GetCurrentWindowsBuild()
        {
            // This returns "0" when the value cannot be read.
            return (string)this.GetRegValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuild", "0");
        }

        // <summary>
        // Reads the registry installation path of UPDMGR.
        // </summary>
        // <returns>The registry value read indicating UPDMGR's installation path.</returns>
        public string GetUPDMGRInstallationPath()
        {
            string installationPath = string.Empty;

            try
            {
                this._logger.Info("RegistryHelper::GetUPDMGRInstallationPath::Entering...");

                string registryKeyPath = "SOFTWARE\\ZenleRen\\UPDMGR\\InstallSettings";
                // This reads the 32-bit view, with the default path returned on a missing value or
                // on error.
                installationPath = (string)this.GetRegValue(registryKeyPath, "Install Dir", RegistryHelper.DEFAULT_UPDMGR_PATH, true);

                if (string.IsNullOrEmpty(installationPath))
                {
                    _logger.Debug("RegistryHelper::GetUPDMGRInstallationPath::Path empty");
                    installationPath = RegistryHelper.DEFAULT_UPDMGR_PATH;
                    _logger.Debug("RegistryHelper::GetUPDMGRInstallationPath::Path Default Path");
                }
            }
            catch (Exception ex)
            {
                installationPath = RegistryHelper.DEFAULT_UPDMGR_PATH;
                _logger.Error("RegistryHelper::GetUPDMGRInstallationPath::Exception received: " + ex.Message);
            }

            return installationPath;
        }

        private string GetProgramDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Settings.Default.InstallationFolder);

            // The fallback is built from the same folder and setting as the line above, so it
            // yields the same path.
            if (!Directory.Exists(path))
            {
                path = RegistryHelper.DEFAULT_ProgramData_PATH;
            }

            return path;
        }

        // <summary>
        // Sets Affiliate id.
        // </summary>
        // <param name="affId">Affiliate id.</param>
        public void SetAffId(string affId)
        {
            _logger.Info("RegistryHelper::SetAffId: " + affId);

            if (!string.IsNullOrEmpty(affId))
            {
                // The affiliate id is written to the 64-bit view, which GetAffIDFromRegistry below
                // reads. The key must already exist.
                const bool is32Bits = false;

                bool success = SetRegValue(Settings.Default.CspCachePath + Settings.Default.ApplicationID, Settings.Default.AffIDKeyName, affId, RegistryValueKind.String, is32Bits);
                this._logger.Debug("RegistryHelper::SetAffId -  Result: " + success);
            }
            else
            {
                this._logger.Error("RegistryHelper::SetAffId -  AffId is empty");
            }
        }

        // <summary>
        // Temporarily collects the affID from the registry if it exists
        // </summary>
        // <returns>Affiliate Id</returns>
        public string GetAffIDFromRegistry()
        {
            string returnAffiliate = Settings.Default.DefaultAffId;
            string registryValue = (string)this.GetRegValue(Settings.Default.CspCachePath + Settings.Default.ApplicationID, Settings.Default.AffIDKeyName);

            // Only an all-digits value is accepted; anything else, including null, keeps the
            // configured default.
            if (!string.IsNullOrEmpty(registryValue) && Regex.IsMatch(registryValue, "^\\d+$"))
            {
                returnAffiliate = registryValue;
            }

            return returnAffiliate;
        }

        // <summary>
        // Sets IECompatible register value.
        // </summary>
        public void SetIECompatible()
        {
            _logger.Info("RegistryHelper::SetAffIdSetIECompatible");
        }

        // <summary>
        // Checks pending rebooting value
        // </summary>
        public bool IsRestartingPendingValue()
        {
            _logger.Info("RegistryHelper::IsRestartingPendingValue");

            bool restartRequired = false;

            try
            {
                string registryKeyPath = "SOFTWARE\\ZenleRen\\Volatile\\BraraRioClass";
                object restartPending = this.GetRegValue(registryKeyPath, "IsRestartPending");

                if (restartPending != null)
                {
                    // A value that is not a DWORD makes this cast throw, and the catch then
                    // reports no restart pending.
                    restartRequired = (int)restartPending == 1;
                }
            }
            catch (Exception)
            {
            }

            return restartRequired;
        }

        // <summary>
        // Checks if .net 4.5 installed
        // </summary>
        public bool IsNetFramework4_5Installed()
        {
            _logger.Info("RegistryHelper::IsNetFramework4_5Installed");
            bool isINstall = false;
            try
            {
                string registryKeyPath = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";
                object release = this.GetRegValue(registryKeyPath, "Release");
                if (release != null)
                {
                    // 378389 is the lowest Release value that marks .NET Framework 4.5; later 4.x
                    // releases have higher numbers and also pass.
                    isINstall = (int)release >= 378389;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("IsNetFramework4_5Installed  ERROR" + ex);
            }
            return isINstall;
        }

        // <summary>
        // This method gets the current version of YAP installed.
        // </summary>
        // <returns>The current version of YAP installed.</returns>
        public string GetBraraRioVersion()
        {
            string braraRioVersion = "0.0.0.0";

            try
            {
                this._logger.Info("RegistryHelper::GetBraraRioVersion::Entering...");

                string registryKeyPath = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistryInstallInfoSubPath;
                // On a 64-bit OS this reads the 64-bit view. Otherwise it asks for the 32-bit
                // view, which on a 32-bit OS is the only one.
                object installedVersion = Environment.Is64BitOperatingSystem ? this.GetRegValue(registryKeyPath, "InstalledVersion") : this.GetRegValue(registryKeyPath, "InstalledVersion", true);

                if (installedVersion != null)
                {
                    braraRioVersion = (string)installedVersion;
                }
            }
            catch (Exception)
            {
            }

            return braraRioVersion;
        }

        // <summary>
        // This method is used to get Current INF Name from registry
        // </summary>
        // <returns>The current version of YAP Current INF Name.</returns>
        public string GetCurrentINFName()
        {
            string currentInfName = string.Empty;

            try
            {
                string registryPath = "SOFTWARE\\ZenleRen\\BraraRio\\Settings";
                // The view is chosen by OS bitness, as in GetBraraRioVersion.
                object installedInf = Environment.Is64BitOperatingSystem ? this.GetRegValue(registryPath, "CurrentINFName") : this.GetRegValue(registryPath, "CurrentINFName", true);

                if (installedInf != null)
                {
                    currentInfName = (string)installedInf;
                }
            }
            catch (Exception)
            {
            }

            return currentInfName;
        }

        // <summary>
        // This method gets the names of the sub keys of the specified key
        // </summary>
        // <param name="hive">Registry hive.</param>
        // <param name="keyPath">Full path to the key</param>
        // <returns>Array list of registry sub keys</returns>
        public static string[] GetRegistrySubKeys(RegistryKey hive, String keyPath)
        {
            // An empty array, never null, is returned for a missing key or any error.
            string[] result = new string[0];

            try
            {
                RegistryKey regKey = hive.OpenSubKey(keyPath, false);
                if (regKey != null)
                {
                    result = regKey.GetSubKeyNames();
                    regKey.Close();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
