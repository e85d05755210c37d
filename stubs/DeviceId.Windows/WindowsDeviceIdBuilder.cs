// Stand-in for DeviceId.Windows, which no registry here serves: the Windows-only part of a
// DeviceIdBuilder, on top of the served DeviceId package.
using System;

namespace DeviceId
{
    /// <summary>
    /// Adds components to the wrapped builder; used only through OnWindows.
    /// </summary>
    public class WindowsDeviceIdBuilder
    {
        public DeviceIdBuilder BaseBuilder { get; }

        public WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
        {
            BaseBuilder = baseBuilder;
        }
    }

    public static class WindowsDeviceIdBuilderExtensions
    {
        /// <summary>
        /// Runs the configuration only when the process runs on Windows.
        /// </summary>
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilderConfiguration)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                windowsBuilderConfiguration?.Invoke(new WindowsDeviceIdBuilder(builder));
            return builder;
        }
    }
}
