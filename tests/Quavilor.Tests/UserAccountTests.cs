/*
 * Tests of UserAccount that prepare their state through SystemRegistry and an accounts file. The
 * constructor seeds the LogonUI selected-user SID before each test. The tests then read that SID
 * back, check the account-picture access flag, and verify passwords for the user whose name is
 * stored under that SID's Volatile Environment key.
 */
using System;
using System.IO;
using Quavilor.System;
using Quavilor.User;
using Xunit;

namespace Quavilor.Tests
{
    public class UserAccountTests
    {
        private const string UserSid = "S-1-5-21-2000-3000-4000-1001";

        public UserAccountTests()
        {
            // CurrentUserSid keeps the first SID it reads, so every test sets the same one.
            SystemRegistry.SetLocalMachineString(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI", "SelectedUserSID", UserSid);
        }

        [Fact]
        public void CurrentUserSidComesFromLogonUISelectedUserSid()
        {
            Assert.Equal(UserSid, UserAccount.CurrentUserSid);
        }

        [Fact]
        public void EnableReadAccountPictureWritesAppsReadAccess()
        {
            // Deleting the value first proves that EnableReadAccountPicture writes it, rather than
            // the assertion finding a value left by an earlier run.
            SystemRegistry.DeleteLocalMachineValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AccountPicture\Users", "AppsReadAccess");

            UserAccount.EnableReadAccountPicture();

            Assert.Equal("1", SystemRegistry.GetLocalMachineString(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AccountPicture\Users", "AppsReadAccess"));
        }

        [Fact]
        public void VerifyPasswordChecksTheSelectedUsersPassword()
        {
            // VerifyPassword is expected to take the user name from this per-SID key, so
            // "patternuser" is the account being checked.
            SystemRegistry.SetUserString(UserSid + @"\Volatile Environment", "USERNAME", "patternuser");
            string accounts = Path.GetTempFileName();
            // The accounts file holds one name:password pair per line, and the ADVAPI32_ACCOUNTS
            // variable points the logon at it.
            File.WriteAllText(accounts, "otheruser:Right pass\npatternuser:Right pass\n");
            Environment.SetEnvironmentVariable("ADVAPI32_ACCOUNTS", accounts);
            try
            {
                // Counting this process's open descriptors before the calls lets the later
                // assertion detect a token handle that was left open.
                int openHandles = Directory.GetFileSystemEntries("/proc/self/fd").Length;

                Assert.True(UserAccount.VerifyPassword("Right pass"));
                Assert.False(UserAccount.VerifyPassword("Wrong pass"));
                // The token of the successful logon is closed again.
                Assert.Equal(openHandles, Directory.GetFileSystemEntries("/proc/self/fd").Length);
            }
            finally
            {
                // The variable is cleared and the temporary file deleted even on failure, so later
                // tests never point at a missing file.
                Environment.SetEnvironmentVariable("ADVAPI32_ACCOUNTS", null);
                File.Delete(accounts);
            }
        }
    }
}
