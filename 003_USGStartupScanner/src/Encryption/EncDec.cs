using System;
using System.IO;
using System.Security.Cryptography;

namespace Encryption
{
    /// <summary>
    /// The database files: a 16-byte salt, a 16-byte IV, then the data encrypted with AES-256,
    /// its key derived from the password with PBKDF2 (10000 rounds).
    /// </summary>
    static class EncDec
    {
        public static byte[] Decrypt(byte[] data, string password)
        {
            byte[] salt = new byte[16], iv = new byte[16];
            Array.Copy(data, 0, salt, 0, 16);
            Array.Copy(data, 16, iv, 0, 16);
            using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(password, salt, 10000))
            using (Aes aes = Aes.Create())
            {
                aes.Key = derived.GetBytes(32);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 32, data.Length - 32);
                }
            }
        }
    }
}
