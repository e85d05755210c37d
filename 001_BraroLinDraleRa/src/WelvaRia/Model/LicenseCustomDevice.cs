/*
 * Builds this computer's identity and a license request from it. GetDeviceID joins three hardware
 * identifiers through DeviceIdBuilder. CreateLicenseRequestNew puts that id into a LicenseCustom
 * together with the printer count, the dates, the demo flag and the purchase code.
 */
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using DeviceId;
using Newtonsoft.Json;
using System;

namespace BraroLin.DraleRa.WelvaRia.Model
{
    public partial class CustomLicenseModel
    {
        /// <summary>
        /// Идентификатор этого компьютера: процессор, материнская плата и системный диск.
        /// </summary>
        public static string GetDeviceID()
        {
            // The same computer yields a different id once any of these three values changes, for
            // example after its system disk is replaced.
            return new DeviceIdBuilder()
                .OnWindows(windows => windows
                    .AddProcessorId()
                    .AddMotherboardSerialNumber()
                    .AddSystemDriveSerialNumber())
                .ToString();
        }

        /// <summary>
        /// Запрос лицензии для этого компьютера: Base64 от JSON LicenseCustom.
        /// </summary>
        public static string CreateLicenseRequestNew(int printersQuantity, DateTime expireDate, DateTime startDate, bool isDemo, string purchaseCode)
        {
            var request = new LicenseCustom
            {
                DeviceId = GetDeviceID(),
                PrintersQuantity = printersQuantity,
                ExpireDate = expireDate,
                StartDate = startDate,
                IsDemo = isDemo,
                PurchaseCode = purchaseCode
            };
            // EncodeBase64 is the Util string extension, so the result is Base64 of the JSON
            // text's UTF-8 bytes.
            return JsonConvert.SerializeObject(request).EncodeBase64();
        }
    }
}
