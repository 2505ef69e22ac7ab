/*
 * Tests of CryptoPatternLock, which encrypts a password with a digit pattern as the key. The tests
 * check that a password decrypts only with the same pattern, that an odd-length pattern gets a '0'
 * appended, and that one instance keeps no key from an earlier call. A last test checks that
 * EncryptPattern's Base64 output equals a result built by hand with AES.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Quavilor.Cryptography;
using Xunit;

namespace Quavilor.Tests
{
    public class CryptoPatternLockTests
    {
        [Fact]
        public void PasswordEncryptedWithPatternDecryptsOnlyWithThatPattern()
        {
            string cipherText = new CryptoPatternLock().EncryptPassword("S3cret pass", "14753");

            Assert.Equal("S3cret pass", new CryptoPatternLock().DecryptPassword(cipherText, "14753"));

            // Decrypting with the wrong pattern may throw CryptographicException or return other
            // text; null stands in for the throw so one assertion covers both failures.
            string withOtherPattern;
            try
            {
                withOtherPattern = new CryptoPatternLock().DecryptPassword(cipherText, "25896");
            }
            catch (CryptographicException)
            {
                withOtherPattern = null;
            }
            Assert.NotEqual("S3cret pass", withOtherPattern);
        }

        [Fact]
        public void OddLengthPatternIsPaddedWithZeroToMakeTheKey()
        {
            // Equal outputs also require that the same text under the same key always encrypts to
            // the same bytes.
            Assert.Equal(new CryptoPatternLock().EncryptPassword("pw", "147"), new CryptoPatternLock().EncryptPassword("pw", "1470"));
        }

        [Fact]
        public void OneInstanceKeepsEachKeyAfterAnEarlierPattern()
        {
            var patternLock = new CryptoPatternLock();
            // The nine-digit pattern runs first so that a longer key left on the instance would
            // change the later shorter-pattern results.
            patternLock.EncryptPassword("pw", "123456789");

            Assert.Equal(new CryptoPatternLock().EncryptPassword("pw", "14"), patternLock.EncryptPassword("pw", "14"));
            Assert.Equal(new CryptoPatternLock().EncryptPattern("14753"), patternLock.EncryptPattern("14753"));
        }

        [Fact]
        public void EncryptPatternIsThePatternUnderTheAllZeroKey()
        {
            byte[] expected;
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(new byte[16], new byte[16]))
            {
                // The expected plaintext is the pattern's UTF-8 bytes plus one zero byte, which
                // AES then pads out to a full block.
                byte[] plain = Encoding.UTF8.GetBytes("14753").Concat(new byte[1]).ToArray();
                expected = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }

            Assert.Equal(Convert.ToBase64String(expected), new CryptoPatternLock().EncryptPattern("14753"));
        }
    }
}
