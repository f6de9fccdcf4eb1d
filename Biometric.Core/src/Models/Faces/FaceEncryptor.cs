/*
 * Encrypts strings with AES to Base64 text and back, and computes a SHA-256 fingerprint of a face
 * image. EncryptString and DecryptString build the same key and IV on every call, so text from one
 * can be read only by the other with matching values. TryCalculateFaceHashCode is separate: it
 * decodes a Base64 image, re-encodes it and hashes the result, returning null on any failure.
 */
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp;
using System.Security.Cryptography;
using System.Text;

namespace Biometric.Core.Models.Faces;

/// <summary>
/// Инкапсулирует шифрование и дешифрование строк, а также вычисление хэш-кода для лиц.
/// </summary>
public class FaceEncryptor
{
    /// <summary>
    /// Шифрует входную строку с использованием AES.
    /// </summary>
    /// <param name="inputString">Строка, которую нужно зашифровать.</param>
    /// <returns>Зашифрованная строка в формате Base64.</returns>
    public static string EncryptString(string inputString)
    {

        // DecryptString creates the same 16-byte array, the AES block size, and the two must match
        // or the first decrypted block comes out wrong.
        byte[] iv = new byte[16];
        byte[] encryptedBytes;
        string encryptionKey = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
        using (Aes aesAlg = Aes.Create())
        {
            // The key string becomes UTF-8 bytes. AES accepts only 16, 24 or 32 bytes, and
            // DecryptString must derive identical ones.
            aesAlg.Key = Encoding.UTF8.GetBytes(encryptionKey);
            aesAlg.IV = iv;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        // The writer encodes the text as UTF-8 into the CryptoStream, which by
                        // default uses CBC with PKCS7 padding. For example, a 5-character ASCII
                        // input pads to one 16-byte block, which becomes 24 Base64 characters.
                        swEncrypt.Write(inputString);
                    }
                    // Read only after the writer's using block ends, because disposing the writer
                    // flushes the final padded block. ToArray still works after the MemoryStream
                    // has been closed.
                    encryptedBytes = msEncrypt.ToArray();
                }
            }
        }
        return Convert.ToBase64String(encryptedBytes);
    }

    /// <summary>
    /// Расшифровывает входную строку с использованием AES.
    /// </summary>
    /// <param name="inputString">Строка, которую нужно расшифровать, в формате Base64.</param>
    /// <returns>Расшифрованная исходная строка.</returns>
    public static string DecryptString(string inputString)
    {
        byte[] iv = new byte[16];
        // Throws FormatException for text that is not valid Base64, and a wrong key or damaged
        // data usually fails with CryptographicException; neither is caught here.
        byte[] buffer = Convert.FromBase64String(inputString);

        string encryptionKey = "YOUR_32_CHARACTER_ENCRYPTION_KEY";

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Encoding.UTF8.GetBytes(encryptionKey);
            aesAlg.IV = iv;
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
            using (MemoryStream msDecrypt = new MemoryStream(buffer))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Пытается вычислить хэш-код для лица на основе данных из строки в формате Base64.
    /// </summary>
    /// <param name="decryptedString">Строка данных в формате Base64.</param>
    /// <returns>Хэш-код для лица или null в случае неудачи.</returns>
    public static string? TryCalculateFaceHashCode(string decryptedString)
    {
        try
        {
            var base64Data = decryptedString;
            if (decryptedString.Contains(','))
            {
                // For a data URL such as data:image/png;base64,AAAA, the text after the first
                // comma is kept, leaving AAAA.
                var splitPos = decryptedString.IndexOf(',') + 1;
                base64Data = decryptedString.Substring(splitPos, decryptedString.Length - splitPos);
            }
            var bytes = Convert.FromBase64String(base64Data);
            using var image = Image.Load(bytes);
            using var stream = new MemoryStream();
            // Re-encoding as an uncompressed PNG makes the hash depend on the decoded image rather
            // than on the input bytes.
            var encoder = new PngEncoder { CompressionLevel = PngCompressionLevel.Level0 };
            image.Save(stream, encoder);
            // SHA-256 gives 32 bytes, returned as 64 uppercase hex characters.
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream.ToArray()));
        }
        catch (Exception)
        {
            // Any failure, including null input, bad Base64 or an unreadable image, yields null
            // instead of an exception.
            return null;
        }
    }
}
