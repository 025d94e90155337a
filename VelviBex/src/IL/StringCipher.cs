/*
 * Encrypts a string under a pass phrase and reverses it. Encrypt draws a fresh 32-byte salt and a
 * 32-byte IV, has CreateCipher derive the key from the pass phrase and salt, encrypts the UTF-8
 * bytes, and puts salt and IV in front of the cipher text before base64. Decrypt splits the
 * decoded bytes at the same offsets. Both methods must therefore agree on Keysize, which sets the
 * salt length, the IV length and the block length.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VelviBex.IL
{
    /// <summary>
    /// Password-based string encryption: Rijndael with 256-bit key and block, the key derived from
    /// the pass phrase with PBKDF2 and a random salt. The result is base64 of salt, IV and cipher
    /// text.
    /// </summary>
    public static class StringCipher
    {
        /// <summary>
        /// In bits. Keysize / 8 = 32 is also the byte length of the stored salt and IV, so changing
        /// it makes earlier output unreadable.
        /// </summary>
        private const int Keysize = 256;
        /// <summary>
        /// PBKDF2 rounds. Encrypt and Decrypt must use the same count, because the derived key
        /// depends on it.
        /// </summary>
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            var salt = Generate256BitsOfRandomEntropy();
            var iv = Generate256BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var symmetricKey = CreateCipher(passPhrase, salt, iv))
            using (var encryptor = symmetricKey.CreateEncryptor())
            {
                var cipherTextBytes = encryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
                // Layout: bytes 0-31 are the salt, 32-63 the IV, then the cipher text. A 5-byte
                // input pads to one 32-byte block, giving 96 bytes before base64.
                return Convert.ToBase64String(salt.Concat(iv).Concat(cipherTextBytes).ToArray());
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            var all = Convert.FromBase64String(cipherText);
            // n is 32, so the salt is bytes 0-31, the IV bytes 32-63, and the cipher text starts
            // at 2 * n = 64.
            int n = Keysize / 8;
            using (var symmetricKey = CreateCipher(passPhrase, all.Take(n).ToArray(), all.Skip(n).Take(n).ToArray()))
            using (var decryptor = symmetricKey.CreateDecryptor())
            {
                var plainTextBytes = decryptor.TransformFinalBlock(all, 2 * n, all.Length - 2 * n);
                return Encoding.UTF8.GetString(plainTextBytes);
            }
        }

        /// <summary>
        /// 32 random bytes from the system's cryptographic generator.
        /// </summary>
        public static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[Keysize / 8];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(randomBytes);
            return randomBytes;
        }

        private static RijndaelManaged CreateCipher(string passPhrase, byte[] salt, byte[] iv)
        {
            // The key is the first 32 bytes of the PBKDF2 output for this pass phrase and salt, so
            // the same pair always gives the same key.
            using (var password = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            {
                // IV is assigned after BlockSize in this initializer, because setting the block
                // size resets the IV and the IV length is checked against it.
                return new RijndaelManaged
                {
                    BlockSize = Keysize,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    Key = password.GetBytes(Keysize / 8),
                    IV = iv
                };
            }
        }
    }
}
