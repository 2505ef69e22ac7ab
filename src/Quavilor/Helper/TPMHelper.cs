/*
 * Works with TPM-backed RSA keys in the Microsoft Platform Crypto Provider through NCrypt calls,
 * and queries Win32_Tpm over WMI for lockout state. CreateKey makes a persisted RSA machine key
 * protected by a PIN. Encrypt uses that key with PKCS#1 padding and returns Base64. Decrypt
 * presents the same PIN and reverses the process. ExportKey sets a migration password and exports
 * the private blob. Each call opens its own provider and key handles and keeps none of them, so no
 * state is shared between calls. A key must exist from CreateKey before the other key methods can
 * open it by name.
 */
using Microsoft.Win32.SafeHandles;
using Quavilor.CryptNative;
using Quavilor.Diagnosis;
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Quavilor.Helper
{
    class TPMHelper
    {
        private const string BCRYPT_RSAPRIVATE_BLOB = "RSAPRIVATEBLOB";
        private const string BCRYPT_PCP_PLATFORM_TYPE_PROPERTY = "PCP_PLATFORM_TYPE";
        /// <summary>
        /// Property names are passed to NCryptSetProperty with UTF-16 string values. The PIN
        /// property carries the pattern that authorises use of the key.
        /// </summary>
        private const string NCRYPT_PIN_PROPERTY = "SmartCardPin";
        private const string NCRYPT_PCP_MIGRATIONPASSWORD_PROPERTY = "PCP_MIGRATIONPASSWORD";
        private const string MS_PRIMITIVE_PROVIDER = "Microsoft Primitive Provider";
        private const string MS_PLATFORM_CRYPTO_PROVIDER = "Microsoft Platform Crypto Provider";
        /// <summary>
        /// NCrypt returns zero on success. Some checks compare with 0 directly, to the same effect.
        /// </summary>
        private const int S_OK = 0;

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        /// <summary>
        /// Reads the provider's PCP_PLATFORM_TYPE property with two NCryptGetProperty calls: the
        /// first, with a null buffer, reports the size, and the second fills the buffer.
        /// </summary>
        public static TPM_VERSION GetTPMVersion()
        {
            TPM_VERSION tpmVersion = TPM_VERSION.TPM_NONE;
            SafeNCryptProviderHandle hProvider = null;
            int cbOutput = 0;
            try
            {
                //Open a storage provider. This returns a provider handle. 
                NCryptNative.NCryptOpenStorageProvider(out hProvider, MS_PLATFORM_CRYPTO_PROVIDER, 0);
                // Success is judged here from the handle alone, not from the status returned by
                // the open call.
                if (hProvider != null && !hProvider.IsInvalid)
                {
                    //Determine the size of the output buffer, in bytes, required to retrieve the value of property. 
                    if (NCryptNative.NCryptGetProperty(hProvider, BCRYPT_PCP_PLATFORM_TYPE_PROPERTY, null, 0, out cbOutput, CngPropertyOptions.None) == 0 && cbOutput > 0)
                    {
                        // Allocate a buffer that receives the value of the property. 
                        byte[] resultBuffer = new byte[cbOutput];
                        Array.Clear(resultBuffer, 0, resultBuffer.Length);

                        //Get the value of the property
                        if (NCryptNative.NCryptGetProperty(hProvider, BCRYPT_PCP_PLATFORM_TYPE_PROPERTY, resultBuffer, cbOutput, out cbOutput, CngPropertyOptions.None) == 0 && cbOutput > 0)
                        {
                            // The value is a UTF-16 string such as "TPM-Version:2.0 -Level:0-...".
                            // "TPM-Version:1.2" counts as TPM 1.2, any other readable value as TPM
                            // 2.0. A missing provider, missing property or exception leaves TPM_NONE.
                            tpmVersion = Encoding.Unicode.GetString(resultBuffer, 0, cbOutput).Contains("TPM-Version:1.2") ? TPM_VERSION.TPM_12 : TPM_VERSION.TPM_20;
                        }
                    }

                    hProvider.Dispose();
                }
            }
            catch (Exception ex)
            {
                tpmVersion = TPM_VERSION.TPM_NONE;
            }
            return tpmVersion;
        }

        /// <summary>
        /// Returns the status of the first failing NCrypt step, or 0 once the key is finalized. It
        /// returns -1 after an exception, for example when pattern is null. An existing key with
        /// the same name is replaced, so data encrypted with the old key no longer decrypts under
        /// this name.
        /// </summary>
        public static int CreateKey(string keyName, string pattern)
        {
            int ret = 0;
            int nSize = 0;
            SafeNCryptProviderHandle hProvider = null;
            SafeNCryptKeyHandle hKey = null;

            try
            {
                //Open a storage provider. This returns a provider handle. 
                ret = NCryptNative.NCryptOpenStorageProvider(out hProvider, MS_PLATFORM_CRYPTO_PROVIDER, 0);
                if (ret == S_OK && hProvider != null && !hProvider.IsInvalid)
                {
                    //Create a new persisted key, as a machine key like the one every reader opens. 
                    ret = NCryptNative.NCryptCreatePersistedKey(hProvider, out hKey, "RSA", keyName, 0, CngKeyCreationOptions.OverwriteExistingKey | CngKeyCreationOptions.MachineKey);
                    if (ret == S_OK && hKey != null && !hKey.IsInvalid)
                    {
                        // Byte size of the UTF-16 pattern plus its null terminator: "1234" gives
                        // (4 + 1) * 2 = 10.
                        nSize = (pattern.Length + 1) * 2;
                        // The PIN is set before NCryptFinalizeKey so that the finalized key is
                        // created with it. Decrypt later has to present the same pattern.
                        ret = NCryptNative.NCryptSetProperty(hKey, NCRYPT_PIN_PROPERTY, pattern, nSize, 0);
                        if (ret == 0)
                        {
                            ret = NCryptNative.NCryptFinalizeKey(hKey, 0);
                        }

                        hKey.Dispose();
                    }

                    hProvider.Dispose();
                }
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "CreateKey");

                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Calls IsReady on the first Win32_Tpm instance and reports lockout whenever its output
        /// parameter is false. Any exception is logged and leaves false, so a failed query reads as
        /// no lockout.
        /// </summary>
        public static bool IsLockout()
        {
            bool bIsLockout = false;

            try
            {
                var tpmClass = new ManagementClass("Root\\CIMV2\\Security\\MicrosoftTpm:Win32_Tpm");
                var tpmEnumerator = tpmClass.GetInstances().GetEnumerator();
                tpmEnumerator.MoveNext();

                var first = tpmEnumerator.Current as ManagementObject;
                var outParams = new object[1];
                first.InvokeMethod("IsReady", outParams);

                bIsLockout = !((bool)outParams[0]);
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "IsLockout");
            }

            return bIsLockout;
        }

        /// <summary>
        /// Calls ResetAuthLockOut on the first Win32_Tpm instance with no arguments. Failures are
        /// only logged, so a caller has to call IsLockout again to learn the result.
        /// </summary>
        public static void ResetLockout()
        {
            try
            {
                var tpmClass = new ManagementClass("Root\\CIMV2\\Security\\MicrosoftTpm:Win32_Tpm");
                var tpmEnumerator = tpmClass.GetInstances().GetEnumerator();
                tpmEnumerator.MoveNext();

                var first = tpmEnumerator.Current as ManagementObject;
                first.InvokeMethod("ResetAuthLockOut", null);
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "ResetLockout");
            }
        }

        /// <summary>
        /// True only when the named machine key opens. Silent rules out any UI prompt, and an open
        /// failure of any kind counts as the key being absent.
        /// </summary>
        public static bool IsKeyExist(string keyName)
        {
            bool ret = false;
            SafeNCryptProviderHandle hProvider = null;
            SafeNCryptKeyHandle hKey = null;

            try
            {
                if (NCryptNative.NCryptOpenStorageProvider(out hProvider, MS_PLATFORM_CRYPTO_PROVIDER, 0) == S_OK && hProvider != null && !hProvider.IsInvalid)
                {
                    if (NCryptNative.NCryptOpenKey(hProvider, out hKey, keyName, 0, CngKeyOpenOptions.MachineKey | CngKeyOpenOptions.Silent) == 0 && hKey != null && !hKey.IsInvalid)
                    {
                        ret = true;

                        hKey.Dispose();
                    }

                    hProvider.Dispose();
                }
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "IsKeyExist");
            }

            return ret;
        }

        /// <summary>
        /// Returns the ciphertext as Base64, or "" when the provider, the key or either encrypt
        /// call fails, or on an exception such as a null data argument. No PIN is set here, unlike
        /// Decrypt.
        /// </summary>
        public static string Encrypt(string keyName, string data)
        {
            string result = string.Empty;
            SafeNCryptProviderHandle hProvider = null;
            SafeNCryptKeyHandle hKey = null;

            int pcbResult = 0;

            try
            {
                if (NCryptNative.NCryptOpenStorageProvider(out hProvider, MS_PLATFORM_CRYPTO_PROVIDER, 0) == S_OK && hProvider != null && !hProvider.IsInvalid)
                {
                    int nRet = NCryptNative.NCryptOpenKey(hProvider, out hKey, keyName, 0, CngKeyOpenOptions.MachineKey | CngKeyOpenOptions.Silent);
                    // For example, "ab" gives 2 UTF-8 bytes, which the resize below grows to 3.
                    byte[] pbInput = Encoding.UTF8.GetBytes(data);
                    // The input carries one zero byte beyond the UTF-8 data, and Decrypt drops the
                    // last decrypted byte to match.
                    Array.Resize(ref pbInput, pbInput.Length + 1);
                    int pbInputSize = pbInput.Length;

                    if (nRet == S_OK && hKey != null && !hKey.IsInvalid)
                    {
                        // Encrypt
                        nRet = NCryptNative.NCryptEncrypt(hKey, pbInput, pbInputSize, IntPtr.Zero, null, 0, out pcbResult, AsymmetricPaddingMode.Pkcs1);
                        if (nRet == 0 && pcbResult > 0)
                        {
                            // Allocate a buffer that receives the encrypted value
                            byte[] encryptedBuffer = new byte[pcbResult];
                            Array.Clear(encryptedBuffer, 0, encryptedBuffer.Length);

                            // The second call fills the buffer. Its PKCS#1 padding matches the
                            // padding Decrypt passes.
                            nRet = NCryptNative.NCryptEncrypt(hKey, pbInput, pbInputSize, IntPtr.Zero, encryptedBuffer, pcbResult, out pcbResult, AsymmetricPaddingMode.Pkcs1);
                            if (nRet == 0 && encryptedBuffer.Length != 0)
                            {
                                result = Convert.ToBase64String(encryptedBuffer);
                            }
                        }

                        hKey.Dispose();
                    }

                    hProvider.Dispose();
                }
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "Encrypt");

                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Returns "" when any argument is null or empty, when any NCrypt step fails, or when
        /// encryptedData is not valid Base64, since the resulting FormatException is caught.
        /// </summary>
        public static string Decrypt(string keyName, string encryptedData, string pattern)
        {
            string result = string.Empty;

            int ret = 0;
            SafeNCryptProviderHandle hProvider = null;
            SafeNCryptKeyHandle hKey = null;

            int pcbResult = 0;
            int nSize = 0;

            if (string.IsNullOrEmpty(keyName) || string.IsNullOrEmpty(encryptedData) || string.IsNullOrEmpty(pattern))
            {
                result = string.Empty;
            }
            else
            {
                try
                {
                    ret = NCryptNative.NCryptOpenStorageProvider(out hProvider, MS_PLATFORM_CRYPTO_PROVIDER, 0);
                    if (ret == S_OK && hProvider != null && !hProvider.IsInvalid)
                    {
                        ret = NCryptNative.NCryptOpenKey(hProvider, out hKey, keyName, 0, CngKeyOpenOptions.MachineKey | CngKeyOpenOptions.Silent);
                        if (ret == S_OK && hKey != null && !hKey.IsInvalid)
                        {
                            // PIN byte size is worked out as in CreateKey. The pattern must be the
                            // one given to CreateKey for the decrypt to succeed.
                            nSize = (pattern.Length + 1) * 2;
                            ret = NCryptNative.NCryptSetProperty(hKey, NCRYPT_PIN_PROPERTY, pattern, nSize, 0);
                            if (ret == 0)
                            {
                                byte[] pbInput = Convert.FromBase64String(encryptedData);

                                // The output buffer is a fixed 256 bytes. The decrypt call
                                // overwrites pcbResult with the plaintext length.
                                pcbResult = 256;
                                if (ret == 0 && pcbResult > 0)
                                {
                                    // Allocate a buffer that receives the decrypted value
                                    byte[] decryptedBuffer = new byte[pcbResult];
                                    Array.Clear(decryptedBuffer, 0, decryptedBuffer.Length);

                                    ret = NCryptNative.NCryptDecrypt(hKey, pbInput, pbInput.Length, IntPtr.Zero, decryptedBuffer, pcbResult, out pcbResult, AsymmetricPaddingMode.Pkcs1);
                                    if (ret == 0 && decryptedBuffer.Length != 0)
                                    {
                                        result = Encoding.UTF8.GetString(decryptedBuffer);
                                        // Drops the zero byte that Encrypt appended: "ab" decrypts
                                        // to 3 bytes, and the first 2 give "ab".
                                        if (pcbResult > 1)
                                        {
                                            result = Encoding.UTF8.GetString(decryptedBuffer, 0, pcbResult - 1);
                                        }
                                    }
                                }
                            }
                            hKey.Dispose();
                        }
                        hProvider.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ETWLogger.Instance.WriteException(ex, "Decrypt");

                    // Releases the handles that the exception kept from being disposed above.
                    hKey?.Dispose();
                    hProvider?.Dispose();
                    result = string.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the NCrypt status of the export, or -1 after an exception. The blob must fit in
        /// the 1024-byte buffer; it is handed out in Base64 as keyBlob, or "" on any failure.
        /// </summary>
        public static int ExportKey(string keyName, string password, out string keyBlob)
        {
            string retStr = string.Empty;
            int ret = 0;
            SafeNCryptProviderHandle hProvider = null;
            SafeNCryptKeyHandle hKey = null;

            byte[] pbOutput = new byte[1024];
            Array.Clear(pbOutput, 0, pbOutput.Length);
            int cbOutput = 0;

            try
            {
                //Open a storage provider. This returns a provider handle. 
                ret = NCryptNative.NCryptOpenStorageProvider(out hProvider, MS_PLATFORM_CRYPTO_PROVIDER, 0);
                if (ret == S_OK && hProvider != null && !hProvider.IsInvalid)
                {
                    // open an existing key
                    ret = NCryptNative.NCryptOpenKey(hProvider, out hKey, keyName, 0, CngKeyOpenOptions.MachineKey | CngKeyOpenOptions.Silent);

                    if (ret == S_OK && hKey != null && !hKey.IsInvalid)
                    {
                        // cbOutput first holds the password's UTF-16 byte size with terminator
                        // ("pw" gives 6). The export call below overwrites it with the blob
                        // length.
                        cbOutput = (password.Length + 1) * 2;
                        // The migration password authorises the export of the private key.
                        ret = NCryptNative.NCryptSetProperty(hKey, NCRYPT_PCP_MIGRATIONPASSWORD_PROPERTY, password, cbOutput, 0);

                        if (ret == S_OK)
                        {
                            // export key
                            ret = NCryptNative.NCryptExportKey(hKey, IntPtr.Zero, BCRYPT_RSAPRIVATE_BLOB, IntPtr.Zero, pbOutput, pbOutput.Length, out cbOutput, 0);
                            if (ret == S_OK)
                            {
                                // Only the first cbOutput bytes are encoded, so the unused zeros
                                // at the end of the buffer stay out of the Base64.
                                retStr = Convert.ToBase64String(pbOutput, 0, cbOutput);
                            }
                        }

                        hKey.Dispose();
                    }
                    hProvider.Dispose();
                }
            }
            catch (Exception ex)
            {
                ETWLogger.Instance.WriteException(ex, "ExportKey");

                ret = -1;
            }

            keyBlob = retStr;
            return ret;
        }
    }
}
