/*
 * String helpers: four forward unchanged to CommonKit's versions, one hashes text to a Guid, and a
 * pair encrypts and decrypts text with a password. EncryptAES writes the IV ahead of the cipher
 * text and DecryptAES reads it back from there. Both get the key from DeriveKey, so the two must
 * keep the same layout and the same key rule.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElbeBex.Core.Extentions
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => CommonKit.StringExtensions.IsNullOrWhiteSpace(value);

        public static bool IsNullOrEmpty(this string value) => CommonKit.StringExtensions.IsNullOrEmpty(value);

        public static bool IsEmpty(this string value) => CommonKit.StringExtensions.IsEmpty(value);

        public static string FormatWith(this string format, params object[] args) => CommonKit.StringExtensions.FormatWith(format, args);

        /// <summary>
        /// MD5 of the UTF-8 text, as a Guid.
        /// </summary>
        public static Guid GetMd5Hash(this string value)
        {
            using (var md5 = MD5.Create())
            {
                // A null value hashes as the empty string; the 16-byte MD5 digest fills the Guid
                // exactly.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }

        /// <summary>
        /// AES-256-CBC with the key SHA-256(password) and a random IV; the result is Base64 of IV + cipher text.
        /// </summary>
        public static string EncryptAES(this string plainText, string password)
        {
            if (plainText == null) throw new ArgumentNullException(nameof(plainText));
            if (password == null) throw new ArgumentNullException(nameof(password));
            using (var aes = Aes.Create())
            {
                // The 32-byte SHA-256 digest selects AES-256.
                aes.Key = DeriveKey(password);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    // The IV goes first and is not encrypted, so DecryptAES can read it back.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    // Read only after the crypto stream is disposed, which writes the final padded
                    // block.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptAES; a wrong password throws CryptographicException.
        /// </summary>
        public static string DecryptAES(this string cipherText, string password)
        {
            if (cipherText == null) throw new ArgumentNullException(nameof(cipherText));
            if (password == null) throw new ArgumentNullException(nameof(password));
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                // BlockSize is 128 bits, so the first 16 bytes are the IV; data shorter than that
                // makes Array.Copy throw.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.Key = DeriveKey(password);
                aes.IV = iv;
                // Decrypts only the bytes after the IV.
                using (var ms = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// The SHA-256 of the UTF-8 password is the 32-byte key, so equal passwords give equal
        /// keys.
        /// </summary>
        private static byte[] DeriveKey(string password)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }
    }
}
