/*
 * Tests the two jobs of CryptographyUtils: PBKDF2 password hashes checked with validatePassword,
 * and Encrypt and Decrypt of passwords that must be read back. The lengths asserted (at most 255
 * and 400 characters) bound what these calls return.
 */
using System;
using Xunit;

namespace HealthMonitor.Tests
{
    public class CryptographyUtilsTests
    {
        [Fact]
        public void PasswordValidatesOnlyAgainstItsOwnHash()
        {
            string hash = CryptographyUtils.CreatePBKDF2Hash("system");

            Assert.True(hash.Length <= 255);
            Assert.True(CryptographyUtils.validatePassword("system", hash));
            Assert.False(CryptographyUtils.validatePassword("System", hash));
            // Hashing the same password twice gives different strings, so checks must go through
            // validatePassword rather than comparing hashes.
            Assert.NotEqual(hash, CryptographyUtils.CreatePBKDF2Hash("system"));
        }

        [Fact]
        public void EncryptedPasswordDecryptsToItself()
        {
            // 102 characters, including a non-ASCII one, check that long and accented values
            // survive the round trip.
            string password = new string('p', 100) + "\u00e9!";

            string encrypted = CryptographyUtils.Encrypt(password);

            Assert.NotEqual(password, encrypted);
            Assert.True(encrypted.Length <= 400);
            Assert.Equal(password, CryptographyUtils.Decrypt(encrypted));
        }

        [Fact]
        public void DecryptRefusesTextThatWasNotEncrypted()
        {
            Assert.ThrowsAny<Exception>(() => CryptographyUtils.Decrypt("password"));
            // Well-formed Base64 that Encrypt did not produce must also throw, not just text that
            // isn't Base64.
            Assert.ThrowsAny<Exception>(() => CryptographyUtils.Decrypt(Convert.ToBase64String(new byte[64])));
        }
    }
}
