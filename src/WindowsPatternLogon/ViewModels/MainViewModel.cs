/*
 * Backs the pattern-logon screen by collecting the signing-in user's SID and name from
 * command-line arguments and resolving their display name, account picture, OS flavour, screen
 * orientation and session language from the registry. These are exposed as properties for binding.
 * A drawn pattern arrives as an integer: CheckPattern accepts it, and SendPatternValue encrypts it
 * and hands it to a separately running command window through WM_COPYDATA, or sends a cancel
 * marker for zero. Per-user settings are values under one settings key, named by the current
 * process user's SID alone or with a prefix (VAL_, PRECP_, HIDDEN_), next to a shared RetryCount
 * value. GetUserInfoFromArgs must run before GetUserImage, which needs UserSid, and
 * GetScreenInformation before ModifyLayouts, which reads IsPortraitScreen.
 */
using System;
using System.Runtime.InteropServices;

using Quavilor.System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using Quavilor.Cryptography;
using Quavilor.Diagnosis;
using Windows.Foundation.Diagnostics;
using Quavilor.User;
using WindowsPatternLogon.Resources.Strings;
using Quavilor.Helper;
using System.Linq;
using System.Globalization;

namespace WindowsPatternLogon.ViewModels
{
    /// <summary>
    /// Main View Model of Windows Pattern Logon Application
    /// </summary>
    public class MainViewModel : PropertyNotifier
    {
        /// <summary>
        /// LogonUI Registry Subkey
        /// </summary>
        private const string LogonUISubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

        /// <summary>
        /// LogonUI SessionData Registry Subkey
        /// </summary>
        private const string LogonUISessionDataSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\SessionData\1";

        /// <summary>
        /// LogonUI UserTile Registry Subkey
        /// </summary>
        private const string LogonUIUserTileSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\UserTile";

        /// <summary>
        /// AccountPicture Registry Subkey
        /// </summary>
        private const string AccountPictureSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\AccountPicture\Users\";

        /// <summary>
        /// Root of per-SID protected user data; SetSessionCultureInfo appends the selected user's
        /// SID and \AnyoneRead\LocaleInfo to it to read that user's language.
        /// </summary>
        private const string SystemProtectedUserData = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SystemProtectedUserData";

        /// <summary>
        /// OSVersion Registry SubKey
        /// </summary>
        private const string OSVersionSubKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Pattern Lock SubKey
        /// </summary>
        private const string PatternLockSubkey = @"SOFTWARE\Quavilor\Settings\PatternLogon";

        /// <summary>
        /// Account DisplayName SubKey
        /// </summary>
        private const string DisplayNameSubKey = @".DEFAULT\Software\Microsoft\IdentityCRL\StoredIdentities\";
        /// <summary>
        /// WM_USER, WM_PAINT, WM_COMMAND and WM_COPYDATA carry their standard Win32 values;
        /// SendPatternValue delivers its string with WM_COPYDATA.
        /// </summary>
        public const uint WM_USER = 0x0400;
        public const uint WM_PAINT = 0x000F;
        public const uint WM_COMMAND = 0x0111;
        public const uint WM_PATTERNLOCK = 0x0488;
        public const uint WM_COPYDATA = 0x004A;
        /// <summary>
        /// Passed unchanged as the wParam of the WM_COPYDATA message in SendPatternValue.
        /// </summary>
        public const int wParamResult = 25095;

        private string _userSid;
        private string _userName;
        private string _userEmail;
        /// <summary>
        /// Starts as the localized prompt from the string resources, so the screen has text before
        /// anything assigns PatternMessage.
        /// </summary>
        private string _patternMessage = Resources.Strings.Resources.W10_PATTERNLOCK_DRAW_YOUR_UNLOCK_PATTERN;
        private ImageBrush _accountPicture;
        private bool _isError;
        private bool _isHorizontal;
        /// <summary>
        /// Static cache filled lazily by the SessionCultureInfo getter, so every instance shares
        /// one culture once it has been resolved.
        /// </summary>
        private static CultureInfo _sessionCultureInfo;

        /// <summary>
        /// Returns the handle of the top-level window whose class name and title both match, or
        /// zero when there is none; SendPatternValue tests the result for a positive value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Declared with a ref COPYDATASTRUCT so the struct is marshalled as a pointer in lParam;
        /// SendMessage blocks until the receiving window has processed the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, uint Msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern int PostMessage(int hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// On success fills phToken with a logon token that the caller must close; on failure
        /// returns false, and the reason is available from GetLastError.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr token);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort GetUserDefaultUILanguage();

        /// <summary>
        /// User SID (Security Identifier)
        /// </summary>
        public string UserSid
        {
            // Unlike the other user properties, this setter writes the field directly instead of
            // going through SetProperty.
            get { return this._userSid; }
            set { this._userSid = value; }
        }

        /// <summary>
        /// User Name
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            // Assigned from the arguments and may later be replaced by the resolved display name
            // in GetUserInfoFromArgs.
            set { SetProperty(ref _userName, value); }
        }

        /// <summary>
        /// User Email
        /// </summary>
        public string UserEmail
        {
            get { return _userEmail; }
            set { SetProperty(ref _userEmail, value); }
        }

        /// <summary>
        /// Pattern message
        /// </summary>
        public string PatternMessage
        {
            get { return _patternMessage; }
            set { SetProperty(ref _patternMessage, value); }
        }

        /// <summary>
        /// User Account Picture
        /// </summary>
        public ImageBrush AccountPicture
        {
            get { return _accountPicture; }
            set { SetProperty(ref _accountPicture, value); }
        }

        /// <summary>
        /// Retry Count
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Check error count
        /// </summary>
        public bool IsError
        {
            get { return _isError; }
            set { SetProperty(ref _isError, value); }
        }

        /// <summary>
        /// Check horizon layout
        /// </summary>
        public bool IsHorizontal
        {
            get { return _isHorizontal; }
            set { SetProperty(ref _isHorizontal, value); }
        }

        /// <summary>
        /// Check Portrait Screen
        /// </summary>
        public bool IsPortraitScreen { get; set; }

        /// <summary>
        /// Check Windows Version
        /// </summary>
        public bool IsWin10 { get; set; } = true;

        /// <summary>
        /// System Command Window handler (Win32 API)
        /// </summary>
        public static int hWndCommand { get; set; }

        /// <summary>
        /// Session CultureInfo from current Session ID
        /// </summary>
        public static CultureInfo SessionCultureInfo
        {
            get
            {
                // The first read calls SetSessionCultureInfo, which always leaves a non-null
                // culture because it falls back to CurrentUICulture. Later reads return the cached
                // value without touching the registry again.
                if (_sessionCultureInfo == null)
                {
                    SetSessionCultureInfo();
                }
                return _sessionCultureInfo;
            }
        }


        /// <summary>
        /// Setting Default Value Methods in Constructor
        /// </summary>
        public MainViewModel()
        {

        }

        /// <summary>
        /// Check input pattern if its value is in range or not
        /// </summary>
        /// <param name="pattern">Input pattern</param>
        /// <returns>true or false</returns>
        public bool CheckPattern(int pattern)
        {
            bool isEnable = false;
            try
            {

                // Only values strictly above 1000 are accepted: 1000 returns false and 1001
                // returns true.
                if (pattern > 1000)
                    isEnable = true;

            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "CheckPattern");
                isEnable = false;
            }

            return isEnable;
        }

        /// <summary>
        /// DisablePatternLock will kill all remained pattern lock data
        /// </summary>
        public void DisablePatternLock()
        {
            // Turns the lock off by writing its status value as 0 first, then deletes the per-user
            // VAL_ value.
            ETWLogger.Instance.LogMessage("Off", LoggingLevel.Information, "DisablePatternLock");

            // Set PatternLock Enable(On/Off) to Disabled(Off)
            SetPatternStatus(false);

            ResetPrivateData();
        }

        /// <summary>
        /// Gets OS Version
        /// </summary>
        public void GetOSVersion()
        {
            try
            {
                // Both values come from the NT CurrentVersion key. IsWin10 changes only when both
                // are non-empty and one of two cases matches; every other combination keeps the
                // current value, which starts as true.
                string osName = SystemRegistry.GetLocalMachineString(OSVersionSubKey, "ProductName");
                string recentBuild = SystemRegistry.GetLocalMachineString(OSVersionSubKey, "CurrentBuild");
                uint currentBuild = 0;

                if (!string.IsNullOrEmpty(osName) && !string.IsNullOrEmpty(recentBuild))
                {
                    // uint.Parse throws on non-numeric build text; the catch below logs it and
                    // leaves IsWin10 unchanged.
                    currentBuild = uint.Parse(recentBuild);

                    // Windows 8.1
                    if (osName.Contains("Windows 8.1") && currentBuild == 9600)
                        IsWin10 = false;
                    // Windows 10
                    else if (osName.Contains("Windows 10") && currentBuild >= 9879)
                        IsWin10 = true;
                }
            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "GetOSVersion");
            }
        }
        /// <summary>
        /// Get pre-defined User Account Picture from %ProgramData% folder
        /// </summary>
        /// <param name="size">Account picture Size (uniquely defined in MICROSOFT Windows Operating Systems and belongs to Windows registries.</param>
        /// <returns>true or false</returns>
        public bool GetUserImage(UserImageSize size)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose, "GetUserImage");

            bool isEnable = false;
            // Starts as the packaged Windows 10 picture, which is used as-is when UserSid is
            // empty.
            string imageValue = "pack://application:,,,/Resources/Image/AccountPicture_W10.png";
            ImageSource accImg = null;

            ETWLogger.Instance.LogMessage("Image Size : " + size, LoggingLevel.Information, "GetUserImage");

            if (!string.IsNullOrEmpty(UserSid))
            {
                try
                {
                    // The value name is the enum member's text, read under
                    // AccountPicture\Users\<SID>, so each size maps to its own registry value
                    // holding a file path.
                    imageValue = SystemRegistry.GetLocalMachineString(AccountPictureSubKey + UserSid, size.ToString());

                    // If current User Image file does not exist, then load default User Image file
                    if (!File.Exists(imageValue))
                    {
                        // The second fallback is the shared default picture under ProgramData. If
                        // that file is also missing, a packaged image is chosen by IsWin10, so
                        // GetOSVersion should have run first.
                        imageValue = @"C:\ProgramData\Microsoft\User Account Pictures\user.png";

                        if (!File.Exists(imageValue))
                        {
                            if (IsWin10)
                                imageValue = @"pack://application:,,,/Resources/Image/AccountPicture_W10.png";
                            else
                                imageValue = @"pack://application:,,,/Resources/Image/AccountPicture_W8.png";
                        }
                    }
                    // True means the SID-based lookup ran without an exception, even when it ended
                    // on a fallback image.
                    isEnable = true;
                }
                catch (Exception e)
                {
                    // After an exception imageValue keeps whatever was last assigned before the
                    // throw, and that is what gets displayed.
                    ETWLogger.Instance.WriteException(e, "GetUserImage");
                }
            }

            // Show user account picture
            accImg = new BitmapImage(new Uri(imageValue, UriKind.RelativeOrAbsolute));
            // The brush is assigned whether or not the lookup succeeded. RelativeOrAbsolute lets
            // the same call accept both a pack URI and a file path.
            AccountPicture = new ImageBrush(accImg);

            return isEnable;
        }

        /// <summary>
        ///  GetUserInfoFromArgs method will get user name and sid from arguments which are passed by cprhost.exe application.
        /// </summary>
        /// <returns>true or false</returns>
        public bool GetUserInfoFromArgs()
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose, "GetUserInfoFromArgs");

            bool isEnable = false;
            string displayNameValue = null;

            try
            {
                // Element 0 is the program path, so real arguments start at index 1, and at least
                // two elements are required below.
                string[] args = Environment.GetCommandLineArgs();

                if (args.Length >= 2)
                {
                    foreach (string arg in args)
                    {
                        // An argument starting with "S-" is split on commas: a piece starting with
                        // "S-" becomes UserSid, and any other piece becomes UserName and marks
                        // success. For example, "S-1-5-21-1,John" followed by "Smith" gives
                        // UserSid "S-1-5-21-1" and UserName "John".
                        if (!string.IsNullOrEmpty(arg) && arg.StartsWith("S-"))
                        {
                            foreach (string ut in arg.Split(','))
                            {
                                if (ut.StartsWith("S-"))
                                {
                                    UserSid = ut;
                                }
                                else
                                {
                                    UserName = ut;
                                    isEnable = true;
                                }
                            }
                        }
                        else
                        {
                            // Arguments without an SID are appended with a space only after a name
                            // has been found, which rebuilds names that the command line split on
                            // spaces. In the example above this yields "John Smith", and the
                            // program path at index 0 is skipped because no name exists yet.
                            if (isEnable)
                                UserName = UserName + " " + arg;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "GetUserInfoFromArgs");
                isEnable = false;
            }

            if (isEnable)
            {
                try
                {
                    // Success requires both a name and a SID; a SID argument with no name piece
                    // ends up false here.
                    if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserSid))
                    {
                        // if Email address is detected, then get the Display Name
                        if (UserName.Contains('.') && UserName.Contains('@'))
                        {
                            // The lookup path is the stored-identities key under the default
                            // profile, followed by the email and SID as two subkey levels.
                            displayNameValue = SystemRegistry.GetUserString(DisplayNameSubKey + UserName + "\\" + UserSid, "DisplayName");

                            // When no display name is found, UserName stays the email and
                            // UserEmail stays unset; TryAuthentication then signs in with the
                            // email taken from UserName.
                            if (!string.IsNullOrEmpty(displayNameValue))
                            {
                                UserEmail = UserName;
                                UserName = displayNameValue;
                            }
                        }
                        isEnable = true;
                    }
                    else
                    {
                        isEnable = false;
                    }
                }
                catch (Exception e)
                {
                    ETWLogger.Instance.WriteException(e, "GetUserInfoFromArgs");
                    isEnable = false;
                }

            }

            return isEnable;
        }

        /// <summary>
        /// Get Pattern Lock Retry Count for security reasons
        /// </summary>
        /// <returns>Retry Count</returns>
        public int GetRetryCount()
        {
            int count = 0;

            try
            {
                // Any exception from the read is logged and yields 0.
                count = SystemRegistry.GetLocalMachineDWord(PatternLockSubkey, "RetryCount");

                ETWLogger.Instance.LogMessage("Retry Count : " + count, LoggingLevel.Information, "GetRetryCount");
            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "GetRetryCount");
                count = 0;
            }
            return count;
        }

        /// <summary>
        /// Get primary monitor information
        /// </summary>
        public void GetScreenInformation()
        {
            double height = SystemParameters.PrimaryScreenHeight;
            double width = SystemParameters.PrimaryScreenWidth;

            // A square screen counts as portrait; for example, 1080 wide by 1920 high is portrait
            // and 1920 by 1080 is not.
            if (height >= width)
                IsPortraitScreen = true;
            else
                IsPortraitScreen = false;

            ETWLogger.Instance.LogMessage("ScreenH : " + height + ", ScreenW : " + width, LoggingLevel.Information, "GetScreenInformation");
        }

        /// <summary>
        /// Modify layouts for some devices ( 8" tablets )
        /// </summary>
        public void ModifyLayouts()
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose, "ModifyLayouts");

            // SystemParameters reports device-independent units. Horizontal layout is chosen only
            // for landscape with a height of at most 800: 1280x800 gives true and 1920x1080 gives
            // false. IsPortraitScreen must already be set by GetScreenInformation.
            double height = SystemParameters.PrimaryScreenHeight;

            // landscape and 8", then enable horizontal layout
            if (!IsPortraitScreen && height <= 800)
                IsHorizontal = true;
            else
                IsHorizontal = false;
        }

        /// <summary>
        /// Set Pattern Lock Retry Count
        /// </summary>
        /// <param name="nRetry"></param>
        public void SetRetryCount(int nRetry)
        {
            try
            {
                ETWLogger.Instance.LogMessage("Retry Count : "+nRetry, LoggingLevel.Information, "SetRetryCount");
                // Failures are logged and swallowed, so the caller cannot tell whether the count
                // was stored.
                SystemRegistry.SetLocalMachineDWord(PatternLockSubkey, "RetryCount", nRetry);
            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "SetRetryCount");
            }
        }

        /// <summary>
        /// Reset LogonUI Event Data
        /// </summary>
        public void ResetPrivateData()
        {
            // The value is named with the SID of the account running this process
            // (UserAccount.CurrentUserSid), not with the UserSid parsed from the arguments.
            string privateDataName = "VAL_" + UserAccount.CurrentUserSid;
            SystemRegistry.DeleteLocalMachineValue(PatternLockSubkey, privateDataName);
        }

        /// <summary>
        /// Restore Windows default Credential Provider
        /// </summary>
        public void RestoreDefaultCredentialProvider()
        {
            string userSid = UserAccount.CurrentUserSid;
            string preCredProv = "PRECP_" + userSid;
            // PRECP_ plus the SID names the value that holds the provider to restore for that
            // user.
            string precpValue = SystemRegistry.GetLocalMachineString(PatternLockSubkey, preCredProv);

            // Nothing is written when that value is absent or empty, so LogonUI keeps its current
            // provider.
            if (!string.IsNullOrEmpty(precpValue))
            {
                // The same provider is written to three places: the LogonUI key, its SessionData\1
                // subkey, and the UserTile value named by the SID.
                SystemRegistry.SetLocalMachineString(LogonUISubKey, "LastLoggedOnProvider", precpValue);
                SystemRegistry.SetLocalMachineString(LogonUISessionDataSubKey, "LastLoggedOnProvider", precpValue);
                SystemRegistry.SetLocalMachineString(LogonUIUserTileSubKey, userSid, precpValue);
            }
        }

        /// <summary>
        /// Send Pattern value to LogonUI application
        /// </summary>
        /// <param name="pattern">pattern value before encryption</param>
        public void SendPatternValue(int pattern)
        {
            string patternStr = null;
            string encPatternStr = null;

            CryptoPatternLock CPL = new CryptoPatternLock();

            try
            {
                // get PatternLockCommand Window handle
                hWndCommand = (int)FindWindow("_PatternCommandClass", "_PatternCommandWindow");

                // The handle is kept in the static hWndCommand. When the window is not found,
                // nothing is sent and no error is reported.
                if (hWndCommand > 0)
                {
                    // Zero means cancel. The literal marker is sent without encryption; every
                    // other value is converted to decimal text and encrypted.
                    if (pattern == 0)
                    {
                        ETWLogger.Instance.LogMessage("Send *****CANCEL***** ", LoggingLevel.Information, "SendPatternValue");
                        encPatternStr = @"*****CANCEL*****";
                    }
                    else
                    {
                        patternStr = pattern.ToString();
                        encPatternStr = CPL.EncryptPattern(patternStr);
                    }

                    // Unicode is requested, so cbData counts two bytes per character plus the
                    // terminator; the 16-character cancel marker gives 2 * 17 = 34 bytes.
                    COPYDATASTRUCT cds = COPYDATASTRUCT.CreateForString(0, encPatternStr, true);
                    // SendMessage returns only after the receiver has handled the message, which
                    // is why the buffer can be freed on the next line.
                    SendMessage(hWndCommand, WM_COPYDATA, wParamResult, ref cds);
                    cds.Dispose();
                }
            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "SendPatternValue");
            }
        }

        /// <summary>
        /// Set Pattern lock On or Off Status
        /// </summary>
        public void SetPatternStatus(bool isOn)
        {
            // The status is a DWORD of 1 or 0 stored under a value named by the bare SID, next to
            // the prefixed per-user values.
            SystemRegistry.SetLocalMachineDWord(PatternLockSubkey, UserAccount.CurrentUserSid, isOn ? 1 : 0);
        }

        /// <summary>
        /// Set current Session CultureInfo
        /// </summary>
        public static void SetSessionCultureInfo()
        {
            // SelectedUserSID names the user chosen on the logon screen, which can differ from the
            // account running this process.
            string sid = SystemRegistry.GetLocalMachineString(LogonUISubKey, "SelectedUserSID");

            try
            {
                if (!string.IsNullOrEmpty(sid))
                {
                    // The language name is turned into a specific culture. A missing or unknown
                    // name throws, is logged, and falls through to the fallback below.
                    _sessionCultureInfo = CultureInfo.CreateSpecificCulture(
                            SystemRegistry.GetLocalMachineString(SystemProtectedUserData + @"\" + sid + @"\AnyoneRead\LocaleInfo", "Language"));
                }
            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "SetSessionCultureInfo");
            }

            // Set CultureInfo of current user if session CultureInfo is null
            if (_sessionCultureInfo == null)
            {
                _sessionCultureInfo = CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Try Logon authentication
        /// </summary>
        /// <param name="passwd">input domain password</param>
        /// <returns>Boolean true or false</returns>
        private bool TryAuthentication(string passwd)
        {
            ETWLogger.Instance.LogMessage("In", LoggingLevel.Verbose, "TryAuthentication");

            bool isEnable = false;
            string userName = null;
            IntPtr token = IntPtr.Zero;

            // An empty password returns false without calling LogonUser.
            if (!string.IsNullOrEmpty(passwd))
            {
                // Prefers UserEmail, which is set only when a display name replaced the email, so
                // the sign-in always uses the account identifier rather than the display name.
                if (string.IsNullOrEmpty(UserEmail))
                    userName = UserName;
                else
                    userName = UserEmail;

                // Uses an empty domain, an interactive logon and the default provider; only the
                // boolean result is kept.
                isEnable = LogonUser(userName, "", passwd, (int)LogonType.Interactive, (int)LogonProvider.Default, ref token);
                // The token is closed immediately because only success or failure is needed.
                CloseHandle(token);
            }
            return isEnable;
        }

        /// <summary>
        /// Get Pattern Status
        /// </summary>
        /// <returns>true or false</returns>
        public bool GetPatternVisibility()
        {
            bool patternVisibility = false;
            int visibility = -1;
            // Reads the HIDDEN_ value for the SID of the account running this process.
            string name = "HIDDEN_" + UserAccount.CurrentUserSid;

            try
            {
                visibility = SystemRegistry.GetLocalMachineDWord(PatternLockSubkey, name);
                // Only exactly 1 returns true, which the log message labels Hidden. A value of 0,
                // any other value or an exception returns false.
                if (visibility == 1)
                    patternVisibility = true;

                ETWLogger.Instance.LogMessage("Pattern Visibility : (1 = Hidden, 0 = Visible) : " + visibility, LoggingLevel.Information, "GetPatternVisibility");
            }
            catch (Exception e)
            {
                ETWLogger.Instance.WriteException(e, "GetPatternVisibility");
            }

            return patternVisibility;
        }

        /// <summary>
        /// COPY DATA(Memory) STRUCTURE
        /// </summary>
        public struct COPYDATASTRUCT : IDisposable
        {
            /// <summary>
            /// The field order matches the Win32 COPYDATASTRUCT (pointer-sized data, byte count,
            /// data pointer), so the struct can be passed by reference as lParam.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            public void Dispose()
            {
                // Clearing the pointer makes a second Dispose do nothing. Because this is a
                // struct, copies hold the same pointer, and disposing one copy does not clear the
                // others.
                if (this.lpData != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(this.lpData);
                    this.lpData = IntPtr.Zero;
                    this.cbData = 0;
                }
            }

            public string AsAnsiString
            {
                get
                {
                    // Reads exactly cbData bytes as ANSI text.
                    return Marshal.PtrToStringAnsi(this.lpData, this.cbData);
                }
            }

            public string AsUnicodeString
            {
                get
                {
                    // Reads UTF-16 text up to the first null character, without using cbData.
                    return Marshal.PtrToStringUni(this.lpData);
                }
            }

            /// <summary>
            /// The buffer is allocated with CoTaskMem and owned by the returned struct until
            /// Dispose. For "1234", Unicode gives cbData 10 and ANSI gives 5.
            /// </summary>
            public static COPYDATASTRUCT CreateForString(int dwData, string value, bool Unicode = false)
            {
                return new COPYDATASTRUCT
                {
                    dwData = new IntPtr(dwData), //unstructured user data from the sender ( uLayer value)
                    lpData = Unicode ? Marshal.StringToCoTaskMemUni(value) : Marshal.StringToCoTaskMemAnsi(value), // string data sent by the receiver
                    cbData = Unicode ? 2 * (value.Length + 1) : (value.Length + 1), // the length in bytes ( wide chars is 2 bytes ! )
                };
            }
        }
    }
}
