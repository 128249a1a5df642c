/*
 * Computes hash digests and returns them as lower-case hex strings, each algorithm object disposed
 * after one use.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dortatro.Utils
{
    /// <summary>Hashes as lower-case hex. The file hashes are null when the file does not exist.</summary>
    public static class Hashes
    {
        /// <summary>
        /// Computes a one-way SHA-256 digest of the UTF-8 bytes, always 64 hex characters; a null
        /// text throws from GetBytes.
        /// </summary>
        public static string SHA256Encrypt(string text)
        {
            using (var sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        public static string MD5(string filename)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return HashFile(md5, filename);
            }
        }

        public static string SHA1(string filename)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return HashFile(sha1, filename);
            }
        }

        /// <summary>
        /// Streams the file through the algorithm instead of loading it all into memory; a missing
        /// file returns null rather than throwing.
        /// </summary>
        static string HashFile(HashAlgorithm algorithm, string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            using (var stream = File.OpenRead(filename))
            {
                return ToHex(algorithm.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Writes each byte as two lower-case hex digits, for example 10 becomes "0a", so the
        /// result is twice the hash length.
        /// </summary>
        static string ToHex(byte[] hash)
        {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
