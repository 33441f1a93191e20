/*
 * Provides string encryption to Base64 with AES, and SHA-256 hashing to lowercase hex. Encrypt and
 * Decrypt derive the key from ENCRYPT_KEY and set the same fixed IV, so text round-trips only
 * while both stay unchanged. LoginMgr uses HashIt to turn passwords into the value sent to the
 * server and stored.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.IO;

namespace TorsaVel.Classes
{
    public class Security
    {

        /// <summary>
        /// The UTF-8 byte length must be 16, 24 or 32; any other length makes setting aes.Key
        /// throw.
        /// </summary>
        private static string ENCRYPT_KEY = "REPLACE_WITH_32_CHAR_SECRET_KEY!"; // Ensure this is 32 characters for AES-256

        // Encrypt a string
        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(ENCRYPT_KEY);
                aes.IV = new byte[16]; // AES uses a 16-byte IV

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (var msEncrypt = new MemoryStream())
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer flushes and closes the CryptoStream, which writes the
                    // final padded block. ToArray is therefore read after this block, and
                    // MemoryStream allows ToArray even once closed.
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(text);
                    }
                    return Convert.ToBase64String(msEncrypt.ToArray()); // Convert to Base64
                }
            }
        }

        // Decrypt a string
        public static string Decrypt(string text)
        {
            try
            {
                byte[] cipherBytes = Convert.FromBase64String(text); // Convert from Base64

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(ENCRYPT_KEY);
                    aes.IV = new byte[16]; // AES uses a 16-byte IV

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (var msDecrypt = new MemoryStream(cipherBytes))
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Invalid Base64, a wrong key or bad padding come back as the exception's message
                // text instead of an exception.
                return ex.Message;
            }
        }

        // Hash a string using SHA-256
        public static string HashIt(string txt)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytesHash = sha256.ComputeHash(Encoding.UTF8.GetBytes(txt));
                // The 32 hash bytes become "AB-CD-..." text. Removing the dashes and lowercasing
                // gives 64 hex characters.
                return BitConverter.ToString(bytesHash).Replace("-", "").ToLower();
            }
        }
    }
}
