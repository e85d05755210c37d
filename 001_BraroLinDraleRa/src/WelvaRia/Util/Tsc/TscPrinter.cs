/*
 * Reads a TSC printer's serial number in three ways: from the USB printer that TSCLIB finds, from
 * a named port that TSCLIB opens, or over TCP by sending a TSPL query and reading one line of
 * reply. Each method catches every exception and returns a sentinel instead of throwing. The USB
 * paths give UnknownSerialNumber and the network path gives "-1", so callers must check for both.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace BraroLin.DraleRa.WelvaRia.Util.Tsc
{
    /// <summary>
    /// Серийный номер принтера TSC: по USB через TSCLIB.dll или по сети через порт 9100.
    /// </summary>
    public static class TscPrinter
    {
        public const string UnknownSerialNumber = "Unknown";

        internal const int EthernetPort = 9100;

        /// <summary>
        /// Запрос TSPL серийного номера принтера.
        /// </summary>
        internal const string SerialNumberQuery = "OUT GETSETTING$(\"SYSTEM\",\"INFORMATION\",\"SERIAL\")\r\n";

        public static string GetUsbSerialNumber()
        {
            try
            {
                // A zero result from the USB query counts as no printer, and the serial is then
                // not read.
                if (TscLibImports.usbportqueryprinter() == 0)
                    return UnknownSerialNumber;
                return ReadSerial(TscLibImports.usbprinterserial());
            }
            catch (Exception)
            {
                return UnknownSerialNumber;
            }
        }

        public static string GetUsbSerialNumberByPort(string printerName)
        {
            try
            {
                TscLibImports.openport(printerName);
                // closeport is in finally so the port is released even if reading the serial
                // throws; the outer catch then turns that exception into UnknownSerialNumber.
                try
                {
                    return ReadSerial(TscLibImports.usbprinterserial());
                }
                finally
                {
                    TscLibImports.closeport();
                }
            }
            catch (Exception)
            {
                return UnknownSerialNumber;
            }
        }

        /// <summary>
        /// Спрашивает серийный номер у сетевого принтера; "-1", если принтер не ответил.
        /// </summary>
        public static string GetEthernetSerialNumber(string ip)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // The connection is bounded by waiting on the task for 2 seconds; on timeout
                    // "-1" is returned and nothing is sent.
                    if (!client.ConnectAsync(ip, EthernetPort).Wait(2000))
                        return "-1";
                    var stream = client.GetStream();
                    // Each ReadByte below waits at most 2 seconds; a timeout throws IOException,
                    // which the catch turns into "-1".
                    stream.ReadTimeout = 2000;
                    byte[] query = Encoding.ASCII.GetBytes(SerialNumberQuery);
                    stream.Write(query, 0, query.Length);

                    var answer = new StringBuilder();
                    int b;
                    // Reads byte by byte up to the first CR or LF or the end of the stream,
                    // casting each byte to a char. Example: the reply "ABC123\r\n" gives "ABC123".
                    while ((b = stream.ReadByte()) >= 0 && b != '\r' && b != '\n')
                        answer.Append((char)b);
                    string serial = answer.ToString().Trim();
                    // A reply that starts with a line break, or holds only spaces, gives "-1".
                    return string.IsNullOrEmpty(serial) ? "-1" : serial;
                }
            }
            catch (Exception)
            {
                return "-1";
            }
        }

        private static string ReadSerial(IntPtr pointer)
        {
            // PtrToStringAnsi returns null for a null pointer, hence the ?. here; null or blank
            // text becomes UnknownSerialNumber.
            string serial = Marshal.PtrToStringAnsi(pointer)?.Trim();
            return string.IsNullOrEmpty(serial) ? UnknownSerialNumber : serial;
        }
    }
}
