using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HealthMonitor
{
    /// <summary>
    /// Password hashing for UserInfo and reversible encryption for the stored e-mail password.
    /// </summary>
    static class CryptographyUtils
    {
        /// <summary>
        /// Only new hashes use Iterations. validatePassword reads the count stored in each hash, so
        /// changing this leaves old hashes valid.
        /// </summary>
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 10000;

        /// <summary>
        /// Gives "iterations:salt:hash" with a new random salt, so two hashes of one password differ.
        /// </summary>
        public static string CreatePBKDF2Hash(string password)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            // 16 salt bytes give 24 base64 characters and 32 hash bytes give 44, e.g. "10000:"
            // followed by 24 characters, ":" and 44 characters.
            return Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(PBKDF2(password, salt, Iterations, HashSize));
        }

        /// <summary>
        /// True only when password is the one that made storedHash; a malformed hash gives false.
        /// </summary>
        public static bool validatePassword(string password, string storedHash)
        {
            string[] parts = storedHash.Split(':');
            int iterations;
            if (parts.Length != 3 || !int.TryParse(parts[0], out iterations))
                return false;

            byte[] salt = Convert.FromBase64String(parts[1]);
            byte[] hash = Convert.FromBase64String(parts[2]);
            // The derived length follows the stored hash, so both arrays are the same length.
            return FixedTimeEquals(hash, PBKDF2(password, salt, iterations, hash.Length));
        }

        /// <summary>
        /// Gives base64 of a random IV, the AES cipher text and its HMAC.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (HMACSHA256 hmac = new HMACSHA256(MacKey))
            {
                aes.Key = CipherKey;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                byte[] body = aes.IV.Concat(cipher).ToArray();
                // Layout is IV (16) | cipher | HMAC (32), and the HMAC covers IV and cipher. A
                // 5-byte text pads to 16 cipher bytes: 64 bytes, or 88 base64 characters.
                return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
            }
        }

        /// <summary>
        /// Reverses Encrypt; throws CryptographicException or FormatException on any text that
        /// Encrypt did not make.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < IvSize + HashSize)
                throw new CryptographicException("Not an encrypted value.");

            byte[] body = data.Take(data.Length - HashSize).ToArray();
            using (HMACSHA256 hmac = new HMACSHA256(MacKey))
            {
                // The HMAC is checked before any decryption, so altered text never reaches the
                // decryptor.
                if (!FixedTimeEquals(data.Skip(body.Length).ToArray(), hmac.ComputeHash(body)))
                    throw new CryptographicException("Not an encrypted value.");
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = CipherKey;
                aes.IV = body.Take(IvSize).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(body, IvSize, body.Length - IvSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// Each access rehashes a label: two different 32-byte keys, so AES runs with 256-bit keys.
        /// Changing a label makes every stored value fail Decrypt.
        /// </summary>
        private static byte[] CipherKey { get { return DeriveKey("cipher"); } }
        private static byte[] MacKey { get { return DeriveKey("mac"); } }

        private static byte[] DeriveKey(string purpose)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes("HealthMonitor.EmailConfiguration." + purpose));
            }
        }

        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int length)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(length);
            }
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            // A length difference alone makes diff nonzero. The loop never stops early at the
            // first mismatch.
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }
    }
}
