/*
 * Finds the signed-in user through the registry and checks a password against that account.
 * CurrentUserSid reads the SID from the LogonUI SelectedUserSID value in HKEY_LOCAL_MACHINE.
 * VerifyPassword uses that SID to read USERNAME from the user's Volatile Environment key under
 * HKEY_USERS, then tries an interactive LogonUser with the name. EnableReadAccountPicture writes
 * AppsReadAccess = "1" under the machine's account picture key.
 */
using Microsoft.Win32;
using Quavilor.Diagnosis;
using Quavilor.System;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;

namespace Quavilor.User
{
    public class UserAccount
    {
        private const string CurrentUserSidSubKey = @"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";
        private const string AccountPictureSubkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\AccountPicture\Users";
        private const string UserInfoSubKey = "Volatile Environment";
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_LOGON_INTERACTIVE = 2;

        private static string _currentUserSid = string.Empty;
        public static string CurrentUserSid
        {
            get
            {
                // An empty result is not cached, so a read that found nothing is retried on the
                // next access.
                if (_currentUserSid == string.Empty)
                {
                    _currentUserSid = GetCurrentUserSid();
                }

                return _currentUserSid;
            }
        }

        private static string GetCurrentUserSid()
        {
            return SystemRegistry.GetLocalMachineString(CurrentUserSidSubKey, "SelectedUserSID");
        }

        public static void EnableReadAccountPicture()
        {
            SystemRegistry.SetLocalMachineString(AccountPictureSubkey, "AppsReadAccess", "1");
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        public static bool VerifyPassword(string password)
        {
            bool isPasswordCorrect = false;
            // Builds "<SID>\Volatile Environment" under HKEY_USERS, the per-session key that holds
            // USERNAME. The domain passed to LogonUser below is empty.
            string UserName = SystemRegistry.GetUserString(CurrentUserSid + string.Format(@"\{0}", UserInfoSubKey), "USERNAME");

            IntPtr handle = IntPtr.Zero;
            // Returns false for a wrong password or an unknown user name; the token handle is
            // written to handle and is only needed for this check, so it is closed again.
            isPasswordCorrect = LogonUser(UserName, "", password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref handle);
            if (isPasswordCorrect)
            {
                CloseHandle(handle);
            }

            // Only the boolean outcome is logged, never the user name or the password.
            ETWLogger.Instance.LogMessage("Verify Password : " + isPasswordCorrect.ToString(), Windows.Foundation.Diagnostics.LoggingLevel.Information, "VerifyPassword");

            return isPasswordCorrect;
        }
    }
}
