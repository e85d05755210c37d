/*
 * Decides whether a printer is present and covered by a license file. It first asks a printer at
 * the given IP for its serial and, when one comes back, tests each license file from the per-user
 * and machine-wide folders against it. If that finds no valid license, it walks the USB printers
 * found through WMI and takes the serial from the device id for VID 2D84 or from TscPrinter for
 * VID 1203. After each printer it repeats the file test. hasPrinter and serial report the last
 * printer seen even when the result is false.
 */
using BraroLin.DraleRa.WelvaRia.Util.Tsc;
using BraroLin.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using static BraroLin.DraleRa.WelvaRia.Model.CommonModel;

namespace BraroLin.DraleRa.WelvaRia.Util.Licensing
{

    public static class LicensingService
    {
        public static bool GetLicenseStatus(out bool hasPrinter, out string serial, string printerIp)
        {
            hasPrinter = false;
            serial = string.Empty;
            serial = TscPrinter.GetEthernetSerialNumber(printerIp);
            // Any value other than "-1" counts as a network printer found.
            if (serial!= "-1")
            {
                hasPrinter = true;

                var files = Utils.ScanDirectory(LocalPaths.Instance.CurrentUserLicenses, Consts.LicenseMask).ToList();
                if (Directory.Exists(LocalPaths.Instance.AllUsersLicenses))
                {
                    files.AddRange(Utils.ScanDirectory(LocalPaths.Instance.AllUsersLicenses, Consts.LicenseMask));
                }

                var correctLicenseExists = false;
                foreach (string fileName in files)
                {
                    // The first file that verifies against the serial ends the search.
                    if (LicenseVerifier.CheckLicence(File.ReadAllBytes(fileName), serial))
                    {
                        correctLicenseExists = true;
                        break;
                    }
                }

                if (correctLicenseExists)
                {
                    return true;
                }
            }

            // Reached only when the network step found no valid license. For a printer with
            // neither VID, serial keeps its earlier value, so the file test repeats with the
            // serial from an earlier printer or from the network step.
            foreach (PrinterInfo printerInfo in PrinterInfo.GetPrintersInfo())
            {
                if (printerInfo.VID.Equals("2D84"))
                {
                    hasPrinter = true;
                    serial = printerInfo.Serial;
                }
                if (printerInfo.VID.Equals("1203"))
                {
                    hasPrinter = true;
                    serial = TscPrinter.GetUsbSerialNumber();
                    // An unknown USB serial is replaced by Consts.SerialNumberSubstitute before
                    // the file test.
                    if (serial == TscPrinter.UnknownSerialNumber)
                    {
                        serial = Consts.SerialNumberSubstitute;
                    }
                }

                
                // The license folders are scanned again for every USB printer.
                var files = Utils.ScanDirectory(LocalPaths.Instance.CurrentUserLicenses, Consts.LicenseMask).ToList();
                if (Directory.Exists(LocalPaths.Instance.AllUsersLicenses))
                {
                    files.AddRange(Utils.ScanDirectory(LocalPaths.Instance.AllUsersLicenses, Consts.LicenseMask));
                }

                var correctLicenseExists = false;
                foreach (string fileName in files)
                {
                    if (LicenseVerifier.CheckLicence(File.ReadAllBytes(fileName), serial))
                    {
                        correctLicenseExists = true;
                        break;
                    }
                }

                if (correctLicenseExists)
                {
                    return true;
                }
            }

            return false;
        }  
    }

    public class PrinterInfo
    {
        public string VID { get; set; }

        public string PID { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// Queries WMI Win32_USBHub for entries captioned as USB printing support, in Russian or
        /// English. From each PNPDeviceID it takes the four characters after "VID_", the four after
        /// "PID_", and everything after the first "-" as the serial. Example:
        /// "USB\VID_ABCD&amp;PID_0001\X-99" gives ABCD, 0001 and 99. With no "-", IndexOf returns
        /// -1 and the serial is the whole id.
        /// </summary>
        public static List<PrinterInfo> GetPrintersInfo()
        {
            var newPrintersInfo = new List<PrinterInfo>();

            foreach (var item in new ManagementObjectSearcher("select * from Win32_USBHub where Caption='Поддержка USB принтера' or Caption='USB Printing Support'").Get())
            {
                var obj = (ManagementObject)item;
                var pnpDeviceId = obj["PNPDeviceID"].ToString().Trim();
                var indVid = pnpDeviceId.IndexOf("VID_");
                var vid = pnpDeviceId.Substring(indVid + 4).Substring(0, 4);
                indVid = pnpDeviceId.IndexOf("PID_");
                var pid = pnpDeviceId.Substring(indVid + 4).Substring(0, 4);
                indVid = pnpDeviceId.IndexOf("-");
                var serial = pnpDeviceId.Substring(indVid + 1);
                newPrintersInfo.Add(new PrinterInfo
                {
                    VID = vid,
                    PID = pid,
                    Serial = serial
                });
            }

            return newPrintersInfo;
        }
    }
}
