/*
 * Extension helpers that turn text into Base64 of its UTF-8 bytes and back, and turn a memory
 * stream into Base64.
 */
using System;
using System.IO;
using System.Text;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util
{
    /// <summary>
    /// Base64 в UTF-8 для строк и потоков
    /// </summary>
    public static class ExtMethods
    {
        public static string EncodeBase64(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string DecodeBase64(this string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        public static string ConvertToBase64(this MemoryStream stream)
        {
            // ToArray copies the whole buffer whatever the stream's Position is, so callers need
            // not rewind first.
            return Convert.ToBase64String(stream.ToArray());
        }
    }
}
