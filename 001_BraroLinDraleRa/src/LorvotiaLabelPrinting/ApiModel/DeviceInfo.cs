/*
 * Collects a snapshot of the local Windows machine: its name plus text read from WMI for the
 * operating system, processor, baseboard and disk drives. GetDeviceInfo fills each property
 * through Identifier, which queries one WMI class and joins one property across all of its
 * instances.
 */
using DeviceId;
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel
{
    public class DeviceInfo
    {
        public string MachineName { get; set; }
        public string OSVersion { get; set; }
        public string Processor { get; set; }
        public string MotherboardSerial { get; set; }
        public string Drives { get; set; }


        public static DeviceInfo GetDeviceInfo() {
            try
            {
                return new DeviceInfo()
                {
                    MachineName = Environment.MachineName,
                    OSVersion = Identifier("Win32_OperatingSystem", "Caption"),
                    Processor = Identifier("win32_processor", "Name"),
                    MotherboardSerial = Identifier("Win32_BaseBoard", "SerialNumber"),
                    Drives = Identifier("Win32_DiskDrive", "Model")
                };
            }
            catch (Exception) {

                new DeviceIdBuilder()
                       .OnWindows(windows => windows
                           .AddProcessorId()
                           .AddMotherboardSerialNumber()
                           .AddSystemDriveSerialNumber());
                // If any WMI query throws, callers get null here rather than a partly filled
                // object.
                return null;
            }

        }


        private static string Identifier(string wmiClass, string wmiProperty)
        {
            // Stays empty when the class has no instances or every instance fails, so the caller
            // gets an empty string rather than null.
            string result = string.Empty;

            ManagementClass mc = new ManagementClass(wmiClass);
            foreach (ManagementObject mo in mc.GetInstances())
            {
                // A missing property value makes ToString throw, and the empty catch skips just
                // that instance.
                try
                {
                    if (string.IsNullOrEmpty(result))
                    {

                        result = mo[wmiProperty].ToString();
                    }
                    else
                    {
                        // Values are joined with ", ", so two drives with models A and B give "A,
                        // B".
                        result = result + ", " + mo[wmiProperty].ToString();
                    }
                }catch { }
            }
            return result;
        }
    }
}
