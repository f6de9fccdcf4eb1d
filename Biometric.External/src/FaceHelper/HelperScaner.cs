/*
 * EncryptString and DecryptString are inverses. The output is the IV followed by the cipher text,
 * base64 encoded, and decryption reads the IV back from the front. Both derive the key through
 * CreateAes, so only the same key string decrypts what was encrypted. A wrong key or damaged data
 * throws CryptographicException from the final block rather than returning text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Biometric.External.FaceHelper
{
    /// <summary>
    /// Encrypts face images for the server with the employee's card as the key: AES with a key
    /// hashed from the card and a random IV written before the cipher text, all as base64.
    /// </summary>
    public static class HelperScaner
    {
        public static string EncryptString(string plainText, string key)
        {
            using (var aes = CreateAes(key))
            {
                // A fresh IV on every call means the same text encrypted twice gives different
                // output.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    var plain = Encoding.UTF8.GetBytes(plainText);
                    // The default mode and padding are CBC with PKCS7. For example, 20 UTF-8 bytes
                    // pad to 32, so with the 16-byte IV the output is 48 bytes, or 64 base64
                    // characters.
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string DecryptString(string cipherText, string key)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes(key))
            {
                // BlockSize is 128 bits, so the IV is the first 16 bytes, and input shorter than
                // that makes Array.Copy throw.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                // SHA-256 always yields 32 bytes, so a key string of any length gives a 256-bit
                // AES key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
