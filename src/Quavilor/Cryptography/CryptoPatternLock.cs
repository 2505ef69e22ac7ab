/*
 * Protects a numeric pattern and a password with AES through CryptoAesProvider and returns the
 * ciphertext as Base64 text. The pattern is encrypted under the fixed _keyAes. The password is
 * encrypted under a key that CreateKey builds from the pattern digits, so DecryptPassword needs
 * the same pattern string that EncryptPassword was given. All three public methods share _ivAes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Quavilor.Cryptography
{
    public class CryptoPatternLock
    {
        private const int KeySize = 16;
        private Byte[] _keyAes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private Byte[] _ivAes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public string EncryptPattern(string patternNumber)
        {
            byte[] key = this._keyAes;
            byte[] bytesData = global::System.Text.Encoding.UTF8.GetBytes(patternNumber);
            Array.Resize(ref bytesData, bytesData.Length + 1);
            CryptoAesProvider provider = new CryptoAesProvider();
            return Convert.ToBase64String(provider.Encrypt(bytesData, key, this._ivAes));
        }

        public string EncryptPassword(string password, string patternNumber)
        {
            byte[] key = CreateKey(patternNumber);
            byte[] bytesData = global::System.Text.Encoding.UTF8.GetBytes(password);
            
            // Array.Resize appends one zero byte, which comes back after decryption as a trailing
            // '\0' character.
            Array.Resize(ref bytesData, bytesData.Length + 1);
            CryptoAesProvider provider = new CryptoAesProvider();
            return Convert.ToBase64String(provider.Encrypt(bytesData, key, this._ivAes));
        }

        public string DecryptPassword(string cipherText, string patternNumber)
        {
            string outText = string.Empty;
            Byte[] key = CreateKey(patternNumber);

            Byte[] cipherArray = Convert.FromBase64String(cipherText);
            CryptoAesProvider provider = new CryptoAesProvider();
            Byte[] passwordArray = provider.Decrypt(cipherArray, key, this._ivAes);
            outText = global::System.Text.Encoding.UTF8.GetString(passwordArray);

            // Drops the final character, the zero byte that EncryptPassword appended; an empty
            // result is returned unchanged.
            if (outText.Length > 0)
            {
                outText = outText.Remove(outText.Length - 1);
            }
            return outText;
        }

        private byte[] CreateKey(string key)
        {
            int nCount = 0;
            int nLen = key.Length;
            Byte[] result = new Byte[nLen];

            // Digits are read in pairs as t1 * 16 + t2. For example, "1234" gives bytes 18 and 52,
            // and "123" is padded to "1230", giving 18 and 48.
            if ((nLen % 2) != 0)
            {
                key = key + "0";     //继续增加数字的长度，为了转换为16进制
                nLen++;
            }

            for (int i = 0; i < nLen; i += 2)
            {
                char t1 = key[i + 0];
                char t2 = key[i + 1];

                // Each character must be a single digit, or Convert.ToInt32 throws
                // FormatException. The largest pair, "99", gives 153, so Convert.ToByte stays in
                // range.
                result[nCount++] = Convert.ToByte(Convert.ToInt32(t1.ToString()) * KeySize + Convert.ToInt32(t2.ToString()));
            }

            // A new key each time, so that _keyAes, the pattern key, keeps its value.
            Byte[] keyAes = new Byte[KeySize];
            // result has one slot per input character, so a pattern longer than 16 characters
            // makes CopyTo throw. Key bytes past the filled pairs stay zero.
            result.CopyTo(keyAes, 0);

            return keyAes;
        }
    }
}
