/*
 * Queries the WMI Win32_USBHub class and splits each device's PNPDeviceID into vendor ID, product
 * ID and serial parts. GetPrintersInfo returns one entry per device found and has no catch, so any
 * WMI or parsing exception reaches the caller. GetPrinterInfoByName runs the same query and
 * parsing, but returns only the first device whose Name matches. It returns null when nothing
 * matches or when anything throws.
 */
using BraroLin.DraleRa.WelvaRia.Util.Tsc;
using System;
using System.Collections.Generic;
using System.Management;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util.BSmart
{
    public class SimplePrinterInfo
    {
        public string VID { get; set; }
        public string PID { get; set; }
        public string Serial { get; set; }

        public static List<SimplePrinterInfo> GetPrintersInfo()
        {
            List<SimplePrinterInfo> printersList = new List<SimplePrinterInfo>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_USBHub ");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                Console.WriteLine("deviceid");
                Console.WriteLine(queryObj["deviceid"].ToString());
                Console.WriteLine("Name");
                Console.WriteLine(queryObj["Name"].ToString());

                string curDeviceID = queryObj["PNPDeviceID"].ToString().Trim();

                // Takes the four characters after "VID_". For an ID such as
                // USB\VID_ABCD&PID_0012\5&1A-22 this gives ABCD, and the "PID_" step below gives
                // 0012.
                int f = curDeviceID.IndexOf("VID_");
                string curVID = curDeviceID.Substring(f + 4).Substring(0, 4);

                f = curDeviceID.IndexOf("PID_");
                string curPID = curDeviceID.Substring(f + 4).Substring(0, 4);

                // The serial is everything after the first hyphen, so the example yields 22. With
                // no hyphen, IndexOf returns -1, Substring(0) runs and the whole ID is kept.
                f = curDeviceID.IndexOf("-");
                string curSerial = curDeviceID.Substring(f + 1);

                printersList.Add(new SimplePrinterInfo() { VID = curVID, PID = curPID, Serial = curSerial });
            }

            return printersList;
        }

        public static SimplePrinterInfo GetPrinterInfoByName(string printerName)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_USBHub ");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    Console.WriteLine(queryObj["Name"].ToString());

                    string curDeviceID = queryObj["PNPDeviceID"].ToString().Trim();

                    int f = curDeviceID.IndexOf("VID_");
                    string curVID = curDeviceID.Substring(f + 4).Substring(0, 4);

                    f = curDeviceID.IndexOf("PID_");
                    string curPID = curDeviceID.Substring(f + 4).Substring(0, 4);

                    f = curDeviceID.IndexOf("-");
                    string curSerial = curDeviceID.Substring(f + 1);

                    // The comparison is exact and case-sensitive, and the loop returns at the
                    // first match.
                    if (queryObj["Name"].ToString() == printerName)
                    {
                        // For this vendor value, the parsed serial is replaced by whatever
                        // TscPrinter.GetUsbSerialNumberByPort returns for the printer name.
                        if (curVID == "1203")
                            curSerial = TscPrinter.GetUsbSerialNumberByPort(printerName);
                        return new SimplePrinterInfo() { VID = curVID, PID = curPID, Serial = curSerial };
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
    }
}
