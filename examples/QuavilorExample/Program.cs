using System;
using Quavilor.Cryptography;
using Quavilor.User;

namespace QuavilorExample
{
    /// <summary>
    /// Sets up pattern logon for the signed-in user the way a settings program would: checks the
    /// user's password, then shows it encrypted with the pattern and the pattern as the logon
    /// window sends it.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: QuavilorExample.exe <pattern> <password>   (pattern as digits, e.g. 14753)");
                return 2;
            }

            string pattern = args[0];
            string password = args[1];

            Console.WriteLine("User SID           : " + UserAccount.CurrentUserSid);

            if (!UserAccount.VerifyPassword(password))
            {
                Console.WriteLine("The password is wrong.");
                return 1;
            }

            string encryptedPassword = new CryptoPatternLock().EncryptPassword(password, pattern);
            Console.WriteLine("Encrypted password : " + encryptedPassword);
            Console.WriteLine("Decrypted password : " + new CryptoPatternLock().DecryptPassword(encryptedPassword, pattern));
            Console.WriteLine("Pattern as sent    : " + new CryptoPatternLock().EncryptPattern(pattern));
            return 0;
        }
    }
}
