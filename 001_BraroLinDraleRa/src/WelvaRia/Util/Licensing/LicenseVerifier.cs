using Standard.Licensing;
using Standard.Licensing.Validation;
using System;
using System.Linq;
using System.Text;

namespace BraroLin.Licensing
{
    /// <summary>
    /// Проверка файла лицензии принтера по его серийному номеру
    /// </summary>
    public static class LicenseVerifier
    {
        /// <summary>
        /// Открытый ключ продукта «Конструктор этикеток» (Designer)
        /// </summary>
        private const string DesignerPublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEzGoapxEMDGE2MMej7DRkY6my0NrHu2MmfUX1lUb1PUcJhkfLOHD9g979st403L0hiLZwIVQbbctw5NOACrYHlw==";

        /// <summary>
        /// Лицензия верна, если она подписана для продукта и выдана на этот серийный номер.
        /// </summary>
        public static bool CheckLicence(byte[] licence, string serial)
        {
            try
            {
                var license = License.Load(Encoding.UTF8.GetString(licence));
                if (license.Validate().Signature(DesignerPublicKey).AssertValidLicense().Any())
                    return false;
                return license.ProductFeatures.Get("LicenseKey") == serial;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
