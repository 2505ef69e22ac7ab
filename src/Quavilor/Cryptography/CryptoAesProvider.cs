/*
 * Encrypts and decrypts byte arrays with the platform Rijndael implementation, using a key and IV
 * from the caller and the algorithm's default mode and padding. Encryption pushes data through a
 * write-mode CryptoStream into a MemoryStream. Decryption pulls data through a read-mode
 * CryptoStream and a StreamReader. Each call creates and releases its own algorithm object, so an
 * instance holds no state between calls.
 */
using System.IO;
using System.Security.Cryptography;

namespace Quavilor.Cryptography
{
    public class CryptoAesProvider : ICryptoProvider
    {
        public byte[] Encrypt(byte[] plainData, byte[] key, byte[] iv)
        {
            byte[] dataResult = null;
            // Key and IV sizes must be valid for Rijndael, for example a 16-byte key and a 16-byte
            // IV; otherwise CreateEncryptor throws before any data is written.
            using (var aesProvider = Rijndael.Create())
            using (var cryptoTransform = aesProvider.CreateEncryptor(key, iv))
            using (var memoryStream = new MemoryStream())
            using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
            {
                try
                {
                    cryptoStream.Write(plainData, 0, plainData.Length);
                    // Writes the final padded block; without this call the last partial block
                    // would be missing from memoryStream when ToArray copies it out.
                    cryptoStream.FlushFinalBlock();

                    dataResult = memoryStream.ToArray();
                }
                finally
                {
                    if (cryptoStream != null)
                    {
                        cryptoStream.Close();
                    }

                    if (memoryStream != null)
                    {
                        memoryStream.Close();
                    }

                    if (cryptoTransform != null)
                    {
                        cryptoTransform.Dispose();
                    }

                    if (aesProvider != null)
                    {
                        aesProvider.Clear();
                    }
                }
            }

            return dataResult;
        }

        public byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
        {
            byte[] dataResult = null;
            using (var aesProvider = Rijndael.Create())
            using (var cryptoTransform = aesProvider.CreateDecryptor(key, iv))
            using (var memoryStream = new MemoryStream(cipherData))
            using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
            using (var reader = new StreamReader(cryptoStream))
            {
                try
                {
                    // The decrypted bytes are decoded as text here and re-encoded as UTF-8 on the
                    // next line, so the returned array holds text bytes. A wrong key or IV usually
                    // surfaces here as a CryptographicException from the padding check.
                    string line = reader.ReadToEnd();
                    dataResult = global::System.Text.Encoding.UTF8.GetBytes(line);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    if (memoryStream != null)
                    {
                        memoryStream.Close();
                    }

                    if (cryptoTransform != null)
                    {
                        cryptoTransform.Dispose();
                    }

                    if (aesProvider != null)
                    {
                        aesProvider.Clear();
                    }
                }
            }

            return dataResult;
        }
    }
}
