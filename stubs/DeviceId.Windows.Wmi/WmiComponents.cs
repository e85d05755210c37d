// Stand-in for DeviceId.Windows.Wmi, which no registry here serves: device-id components read
// from WMI through System.Management (Windows only).
using System.Collections.Generic;
using System.Management;

namespace DeviceId
{
    public static class WmiWindowsDeviceIdBuilderExtensions
    {
        public static WindowsDeviceIdBuilder AddProcessorId(this WindowsDeviceIdBuilder builder)
            => Add(builder, "ProcessorId", "Win32_Processor", "ProcessorId");

        public static WindowsDeviceIdBuilder AddMotherboardSerialNumber(this WindowsDeviceIdBuilder builder)
            => Add(builder, "MotherboardSerialNumber", "Win32_BaseBoard", "SerialNumber");

        /// <summary>
        /// This stub reads the serial of every Win32_DiskDrive, whereas DeviceId.Windows.Wmi finds
        /// the disk that holds the system drive and reads only that one.
        /// </summary>
        public static WindowsDeviceIdBuilder AddSystemDriveSerialNumber(this WindowsDeviceIdBuilder builder)
            => Add(builder, "SystemDriveSerialNumber", "Win32_DiskDrive", "SerialNumber");

        private static WindowsDeviceIdBuilder Add(WindowsDeviceIdBuilder builder, string name, string wmiClass, string wmiProperty)
        {
            builder.BaseBuilder.AddComponent(name, new WmiDeviceIdComponent(wmiClass, wmiProperty));
            return builder;
        }
    }

    /// <summary>
    /// The values of one WMI property over all instances of a class, joined by commas.
    /// </summary>
    public class WmiDeviceIdComponent : IDeviceIdComponent
    {
        private readonly string _wmiClass;
        private readonly string _wmiProperty;

        public WmiDeviceIdComponent(string wmiClass, string wmiProperty)
        {
            _wmiClass = wmiClass;
            _wmiProperty = wmiProperty;
        }

        public string GetValue()
        {
            var values = new List<string>();
            using (var searcher = new ManagementObjectSearcher($"SELECT {_wmiProperty} FROM {_wmiClass}"))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    var value = item[_wmiProperty]?.ToString().Trim();
                    if (!string.IsNullOrEmpty(value))
                        values.Add(value);
                }
            }
            values.Sort();
            return string.Join(",", values);
        }
    }
}
