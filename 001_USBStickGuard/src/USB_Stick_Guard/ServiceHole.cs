/*
 * Turns a string into Base64 TripleDES ciphertext in ECB mode with PKCS7 padding, under a key
 * built from a fixed passphrase. The receiving side must use the same key settings to read it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace USB_Stick_Guard
{
    /// <summary>
    /// Encrypts the file names sent to the service over its pipe (TripleDES, Base64 out).
    /// </summary>
    static class ServiceHole
    {
        private const string Passphrase = "UstickGuardServicePipe01";

        public static string Encrypt(string text, bool useHashing)
        {
            byte[] key = Encoding.UTF8.GetBytes(Passphrase);
            // With hashing on, the key is the passphrase's 16-byte MD5 digest. Without it, the raw
            // UTF-8 bytes must already be a key size TripleDES accepts, or setting Key throws.
            if (useHashing)
            {
                using (MD5 md5 = MD5.Create())
                    key = md5.ComputeHash(key);
            }
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = key;
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
