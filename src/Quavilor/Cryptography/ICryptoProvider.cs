/*
 * Contract for byte-array encryption and decryption, with the key and IV supplied on every call.
 */
namespace Quavilor.Cryptography
{
    interface ICryptoProvider
    {
        byte[] Encrypt(byte[] plainData, byte[] key, byte[] iv);

        byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv);
    }
}
