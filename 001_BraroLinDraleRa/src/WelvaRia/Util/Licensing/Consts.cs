namespace BraroLin.DraleRa.WelvaRia.Util.Licensing
{
    internal static class Consts
    {
        /// <summary>
        /// Маска файлов лицензий принтеров
        /// </summary>
        internal const string LicenseMask = "*.lic";

        /// <summary>
        /// Серийный номер для принтера TSC, не сообщившего свой номер по USB
        /// </summary>
        internal const string SerialNumberSubstitute = "0000000000";
    }
}
