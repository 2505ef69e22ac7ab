/*
 * Declares P/Invoke entry points into the Windows CNG libraries bcrypt.dll and ncrypt.dll, plus
 * the padding flag set passed to the NCrypt encrypt and decrypt calls. None of these methods throw
 * on failure: each returns a status code where zero means success, and SetLastError lets callers
 * read the Win32 error afterwards. A key normally goes through NCryptOpenStorageProvider, then
 * NCryptCreatePersistedKey, then NCryptSetProperty for any creation-time settings, then
 * NCryptFinalizeKey, before it can be exported or used to encrypt or decrypt.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Quavilor.CryptNative
{
    /// <summary>
    /// Algorithm-provider calls from bcrypt.dll.
    /// </summary>
    class BCryptNative
    {
        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern UInt64 BCryptOpenAlgorithmProvider(out IntPtr pProvider, string sAlgID, string sImplementation, Int32 nFlags);
        /// <summary>
        /// pcbResult receives the number of bytes written, or the size needed, so a caller can
        /// query the size with a null buffer and then allocate.
        /// </summary>
        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern UInt64 BCryptGetProperty(IntPtr pAlgorithm, string sProperty, 
            [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbOutput, 
            Int32 cbOutput, [In, Out] ref Int32 pcbResult, Int32 flags);
    }

    class NCryptNative
    {
        /// <summary>
        /// The IntPtr overload is for raw handles, such as the one returned by the IntPtr overload
        /// of NCryptCreatePersistedKey; SafeHandle-typed handles have their own overloads.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int NCryptFreeObject(IntPtr hObject);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int NCryptFreeObject(Microsoft.Win32.SafeHandles.SafeNCryptProviderHandle hObject);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int NCryptFreeObject(Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle hObject);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptOpenStorageProvider([Out] out Microsoft.Win32.SafeHandles.SafeNCryptProviderHandle pProvider, string sProvider, Int32 flags);

        /// <summary>
        /// A null pszKeyName gives an ephemeral key. The key cannot be used until NCryptFinalizeKey
        /// succeeds, so properties that must be fixed at creation are set between these two calls.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptCreatePersistedKey(Microsoft.Win32.SafeHandles.SafeNCryptProviderHandle hProvider, out Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle phKey, string pszAlgId, string pszKeyName, Int32 dwLegacyKeySpec, global::System.Security.Cryptography.CngKeyCreationOptions dwFlags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptCreatePersistedKey(Microsoft.Win32.SafeHandles.SafeNCryptProviderHandle hProvider, out IntPtr phKey, string pszAlgId, string pszKeyName, Int32 dwLegacyKeySpec, global::System.Security.Cryptography.CngKeyCreationOptions dwFlags);

        /// <summary>
        /// pbInput is marshalled as UTF-16 because of CharSet.Unicode, so cbInput counts bytes, not
        /// characters: "RSA" is 6 bytes, or 8 with its terminator.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptSetProperty(Microsoft.Win32.SafeHandles.SafeNCryptHandle hObject, string pszProperty, string pbInput, Int32 cbInput, Int32 dwFlags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptSetProperty(IntPtr hObject, string pszProperty, string pbInput, Int32 cbInput, Int32 dwFlags);

        /// <summary>
        /// This uses the same two-step size pattern: with a null pbOutput, pcbResult returns the
        /// buffer length needed.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern Int32 NCryptGetProperty(Microsoft.Win32.SafeHandles.SafeNCryptHandle hObject, string pszProperty, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbOutput, Int32 cbOutput, out Int32 pcbResult, global::System.Security.Cryptography.CngPropertyOptions dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptFinalizeKey(Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle hKey, Int32 dwFlags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptFinalizeKey(IntPtr hKey, Int32 dwFlags);

        /// <summary>
        /// pszBlobType picks the export format. Calling with a null pbOutput first returns the blob
        /// size in pcbResult.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptExportKey(Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbOutput, Int32 cbOutput, out Int32 pcbResult, Int32 dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptOpenKey(Microsoft.Win32.SafeHandles.SafeNCryptProviderHandle hProvider, out Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle phKey, string pszKeyName, Int32 dwLegacyKeySpec, global::System.Security.Cryptography.CngKeyOpenOptions dwFlags);

        /// <summary>
        /// pvPadding must point to the padding-info structure that dwFlags requires, or be
        /// IntPtr.Zero where the mode uses none.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptEncrypt(Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle hKey, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbInput, Int32 cbInput, [In] IntPtr pvPadding, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbOutput, Int32 cbOutput, out Int32 pcbResult, AsymmetricPaddingMode dwFlags);

        /// <summary>
        /// pcbResult can be smaller than cbOutput once padding is removed, so only that many bytes
        /// of pbOutput are plaintext.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Int32 NCryptDecrypt(Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle hKey, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbInput, Int32 cbInput, [In] IntPtr pvPadding, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] pbOutput, Int32 cbOutput, out Int32 pcbResult, AsymmetricPaddingMode dwFlags);
    }

    /// <summary>
    /// Each value is a distinct bit that matches CNG's padding flags, and it is passed straight
    /// through as dwFlags.
    /// </summary>
    enum AsymmetricPaddingMode
    {
        None = 1,
        Pkcs1 = 2,
        Oaep = 4,
        Pss = 8
    }
}
