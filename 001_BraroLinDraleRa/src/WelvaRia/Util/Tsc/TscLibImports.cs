/*
 * Declares native entry points in TSCLIB.dll, plus the Win32 LoadLibrary call, for internal
 * printer code. String arguments are passed as ANSI char pointers. The name, serial and setting
 * queries return raw IntPtr values, which callers must convert themselves.
 */
using System.Runtime.InteropServices;

namespace BraroLin.DraleRa.WelvaRia.Util.Tsc
{
    internal static class TscLibImports
    {

        /// <summary>
        /// ExactSpelling binds to the export exactly as named, without trying A or W suffixed
        /// variants.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "openport", ExactSpelling = true)]
        internal static extern void openport([In][MarshalAs(UnmanagedType.LPStr)] string PrinterName);

        [DllImport("TSCLIB.dll", EntryPoint = "openportmult", ExactSpelling = true)]
        internal static extern void openportmult([In][MarshalAs(UnmanagedType.LPStr)] string PrinterName);

        [DllImport("TSCLIB.dll", EntryPoint = "closeport", ExactSpelling = true)]
        internal static extern void closeport();

        [DllImport("TSCLIB.dll", EntryPoint = "closeportmult", ExactSpelling = true)]
        internal static extern void closeportmult();

        [DllImport("TSCLIB.dll", EntryPoint = "usbportqueryprinter", ExactSpelling = true)]
        internal static extern int usbportqueryprinter();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprintername", ExactSpelling = true)]
        internal static extern System.IntPtr usbprintername();

        [DllImport("TSCLIB.dll", EntryPoint = "printername", ExactSpelling = true)]
        internal static extern System.IntPtr printername();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprinterserial", ExactSpelling = true)]
        internal static extern System.IntPtr usbprinterserial();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprintsetting", ExactSpelling = true)]
        internal static extern System.IntPtr usbprintsetting();

        /// <summary>
        /// CharSet.Auto resolves to the Unicode LoadLibraryW on current Windows; it returns a
        /// module handle, or IntPtr.Zero on failure.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        internal static extern System.IntPtr LoadLibrary(string lpLibFileName);
    }
}
