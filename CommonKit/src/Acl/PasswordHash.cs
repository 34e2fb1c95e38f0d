/*
 * Hashes and checks passwords with PBKDF2 over SHA-256. CreateHash draws a fresh 16-byte salt and
 * derives 32 bytes at 10000 iterations. ValidatePassword parses the stored string, derives again
 * with the stored salt, count and length, and compares the two results.
 */
using System;
using System.Security.Cryptography;

namespace CommonKit.Acl
{
    /// <summary>
    /// Salted PBKDF2 (SHA-256) password hashes, stored as "iterations:salt:hash" (Base64 parts).
    /// </summary>
    public static class PasswordHash
    {
        private const int SaltBytes = 16;
        private const int HashBytes = 32;
        private const int Iterations = 10000;

        public static string CreateHash(string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            var salt = RandomNumberGenerator.GetBytes(SaltBytes);
            var hash = Pbkdf2(password, salt, Iterations, HashBytes);
            return $"{Iterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }

        /// <summary>
        /// A hash that is not in the format above never matches.
        /// </summary>
        public static bool ValidatePassword(string password, string correctHash)
        {
            if (password == null || correctHash == null) return false;
            var parts = correctHash.Split(':');
            // The iteration count comes from the stored string, not the constant, so hashes made
            // with another count still verify. A count of zero or less is rejected before PBKDF2
            // runs.
            if (parts.Length != 3 || !int.TryParse(parts[0], out var iterations) || iterations <= 0) return false;
            byte[] salt, hash;
            try
            {
                salt = Convert.FromBase64String(parts[1]);
                hash = Convert.FromBase64String(parts[2]);
            }
            catch (FormatException)
            {
                return false;
            }
            // The derived length follows the stored hash, so a stored hash of any length is
            // compared at its own length.
            var test = Pbkdf2(password, salt, iterations, hash.Length);
            // The comparison takes the same time wherever the bytes first differ.
            return CryptographicOperations.FixedTimeEquals(hash, test);
        }

        private static byte[] Pbkdf2(string password, byte[] salt, int iterations, int length)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, length);
        }
    }
}
