/*
 * Turns each setup value into Base64 AES ciphertext and back; both methods build a fresh transform
 * from the same fixed Key and IV, so Decrypt reverses Encrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DataImportSetup
{
    // Encrypts and decrypts each value of DataImportSetup.xml: AES with the key below, written
    // as Base64 so that XML text can hold it.
    public class EncryptDecrypt
    {
        /// <summary>
        /// 32 ASCII bytes, so Aes runs as AES-256; changing these bytes makes existing setup files
        /// unreadable.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("DataImportSetup-settings-key-256");
        /// <summary>
        /// Must stay 16 bytes, the AES block size.
        /// </summary>
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("DataImportSetup!");

        public string Encrypt(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string Decrypt(string text)
        {
            // Text that is not Base64 throws FormatException here, before any decryption.
            byte[] cipher = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                // With the default PKCS7 padding, a wrong key or altered text usually throws
                // CryptographicException.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
