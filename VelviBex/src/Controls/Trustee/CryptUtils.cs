/*
 * Implements the SHA-crypt scheme. Crypt reads an optional rounds count and up to 16 salt
 * characters from the setting, runs the digest steps on one SHA512 instance, and encodes the final
 * 64-byte digest with the same 64-character alphabet MakeSalt draws from. Hash, AppendRepeated,
 * Sequence and Encode64 build the byte sequences the steps share. A result of Crypt can be passed
 * back as the setting, because only the part up to the salt's closing '$' is read.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VelviBex.Controls.Trustee
{
    /// <summary>
    /// SHA-512 based crypt(3) ("$6$") as the board's Linux user table keeps passwords.
    /// </summary>
    public static class CryptUtils
    {
        /// <summary>
        /// Alphabet in crypt order; each character stands for one 6-bit value.
        /// </summary>
        private const string Itoa64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string RoundsPrefix = "rounds=";
        private const int DefaultRounds = 5000;

        /// <summary>
        /// Returns the prefix followed by 16 random salt characters, e.g. "$6$Xy..".
        /// </summary>
        public static string MakeSalt(string prefix)
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder(prefix);
            foreach (var b in bytes)
            {
                // b % 64 keeps the low six bits of each random byte, giving one salt character per
                // byte.
                sb.Append(Itoa64[b % 64]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hashes the password with a "$6$[rounds=N$]salt[$...]" setting and returns "$6$[rounds=N$]salt$hash".
        /// </summary>
        public static string Crypt(string password, string setting)
        {
            string rest = setting.StartsWith("$6$") ? setting.Substring(3) : setting;
            int rounds = DefaultRounds;
            bool customRounds = false;
            if (rest.StartsWith(RoundsPrefix))
            {
                int end = rest.IndexOf('$');
                // Example: "rounds=500$abc" is raised to 1000 rounds, and rest becomes "abc".
                rounds = Math.Max(1000, Math.Min(999999999, int.Parse(rest.Substring(RoundsPrefix.Length, end - RoundsPrefix.Length))));
                rest = rest.Substring(end + 1);
                // Only a setting that named its rounds gets them written back into the result.
                customRounds = true;
            }
            int dollar = rest.IndexOf('$');
            string saltText = dollar < 0 ? rest : rest.Substring(0, dollar);
            // Salt characters past the sixteenth are ignored, both in the hash and in the returned
            // text.
            if (saltText.Length > 16)
            {
                saltText = saltText.Substring(0, 16);
            }
            byte[] key = Encoding.UTF8.GetBytes(password);
            byte[] salt = Encoding.UTF8.GetBytes(saltText);

            using (var sha = SHA512.Create())
            {
                // Digest B is SHA-512 of key, salt and key.
                byte[] b = Hash(sha, key, salt, key);
                var a = new System.Collections.Generic.List<byte>();
                a.AddRange(key);
                a.AddRange(salt);
                // Example: a 3-byte password adds the first 3 bytes of B; a 70-byte password adds
                // all 64 bytes and then the first 6 again.
                AppendRepeated(a, b, key.Length);
                // Walks the bits of the password length from the lowest: a 1 bit adds B and a 0
                // bit adds the key. For example, length 5 (binary 101) adds B, key, B.
                for (int n = key.Length; n > 0; n >>= 1)
                {
                    a.AddRange((n & 1) != 0 ? b : key);
                }
                byte[] digestA = sha.ComputeHash(a.ToArray());

                var dp = new System.Collections.Generic.List<byte>();
                for (int i = 0; i < key.Length; i++)
                {
                    dp.AddRange(key);
                }
                // P is the digest of the key repeated once per key byte, stretched or cut to the
                // key's length.
                byte[] p = Sequence(sha.ComputeHash(dp.ToArray()), key.Length);

                var ds = new System.Collections.Generic.List<byte>();
                // The salt is repeated 16 plus the first byte of digest A times, so between 16 and
                // 271 times.
                for (int i = 0; i < 16 + digestA[0]; i++)
                {
                    ds.AddRange(salt);
                }
                byte[] s = Sequence(sha.ComputeHash(ds.ToArray()), salt.Length);

                byte[] c = digestA;
                // By parity, each round puts P or C first and the other last. It adds S unless r
                // is a multiple of 3, and P unless r is a multiple of 7. For example, round 0
                // hashes C then P, and round 1 hashes P, S, P, C.
                for (int r = 0; r < rounds; r++)
                {
                    var cr = new System.Collections.Generic.List<byte>();
                    cr.AddRange((r & 1) != 0 ? p : c);
                    if (r % 3 != 0)
                    {
                        cr.AddRange(s);
                    }
                    if (r % 7 != 0)
                    {
                        cr.AddRange(p);
                    }
                    cr.AddRange((r & 1) != 0 ? c : p);
                    c = sha.ComputeHash(cr.ToArray());
                }

                var result = new StringBuilder("$6$");
                if (customRounds)
                {
                    result.Append(RoundsPrefix).Append(rounds).Append('$');
                }
                result.Append(saltText).Append('$');
                int[] order =
                {
                    0, 21, 42, 22, 43, 1, 44, 2, 23, 3, 24, 45, 25, 46, 4, 47, 5, 26, 6, 27, 48, 28, 49, 7,
                    50, 8, 29, 9, 30, 51, 31, 52, 10, 53, 11, 32, 12, 33, 54, 34, 55, 13, 56, 14, 35, 15, 36, 57,
                    37, 58, 16, 59, 17, 38, 18, 39, 60, 40, 61, 19, 62, 20, 41
                };
                // Digest bytes are taken three at a time in the table's order and packed into 24
                // bits, first byte highest. Encode64 writes each group low six bits first, as four
                // characters. The 21 groups give 84 characters, and the last byte adds 2 more, 86
                // in all.
                for (int i = 0; i < order.Length; i += 3)
                {
                    Encode64(result, (c[order[i]] << 16) | (c[order[i + 1]] << 8) | c[order[i + 2]], 4);
                }
                Encode64(result, c[63], 2);
                return result.ToString();
            }
        }

        private static byte[] Hash(HashAlgorithm sha, params byte[][] parts)
        {
            var all = new System.Collections.Generic.List<byte>();
            foreach (var part in parts)
            {
                all.AddRange(part);
            }
            return sha.ComputeHash(all.ToArray());
        }

        private static void AppendRepeated(System.Collections.Generic.List<byte> target, byte[] source, int length)
        {
            // Appends whole copies of source while more than 64 bytes remain, then the first
            // remaining bytes. Once length exceeds 64, source must hold 64 bytes.
            for (; length > 64; length -= 64)
            {
                target.AddRange(source);
            }
            for (int i = 0; i < length; i++)
            {
                target.Add(source[i]);
            }
        }

        private static byte[] Sequence(byte[] digest, int length)
        {
            var seq = new System.Collections.Generic.List<byte>();
            AppendRepeated(seq, digest, length);
            return seq.ToArray();
        }

        private static void Encode64(StringBuilder sb, int value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                sb.Append(Itoa64[value & 0x3f]);
                value >>= 6;
            }
        }
    }
}
