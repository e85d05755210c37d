/*
 * Turns a string or a file's contents into a SHA-256 digest written as 64 lowercase hex
 * characters, two per byte.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
    public static class SecureHash
    {
        public static string ComputeSHA256Hash(string input)
        {

            // Encoding.Unicode is UTF-16 little-endian, so "A" hashes the bytes 41 00 and the
            // result differs from a UTF-8 hash of the same text.
            byte[] bytes = Encoding.Unicode.GetBytes(input);

            SHA256Managed sha256 = new SHA256Managed();

            byte[] hash = sha256.ComputeHash(bytes);
            string hashString = string.Empty;
            foreach (byte x in hash)
            {
                // Each byte gives two lowercase hex digits, e.g. 10 becomes "0a".
                hashString += string.Format("{0:x2}", x);
            }
            return hashString;
        }

        public static string ComputeSHA256HashFile(string pathFile)
        {
            // The file is hashed as it streams, not loaded whole.
            using (var stream = File.OpenRead(pathFile))
            using (var sha = SHA256.Create())
            {
                return JoinBytes(sha.ComputeHash(stream));
            }

        }

        public static string JoinBytes(byte[] inBytes)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte inByte in inBytes)
            {
                stringBuilder.Append(inByte.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            }
            return stringBuilder.ToString();
        }

    }
}
