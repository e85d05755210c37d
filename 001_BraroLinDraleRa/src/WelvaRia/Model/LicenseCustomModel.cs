/*
 * Stores and checks a license kept as two values read through RegistersService by name. The
 * license request is Base64-encoded JSON of a LicenseCustom, and the license key is that request
 * string encrypted with EncodeKey. CheckLicense decodes the request and rejects it on expiry, on a
 * start date still ahead, or on a device id different from GetDeviceID, and then requires the
 * re-encrypted request to equal the stored key. The Get… accessors run that check, then decode the
 * request again to read one field, and fall back to a default on any failure. CheckNewLicense
 * promotes a pending request once a supplied key matches it.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BraroLin.DraleRa.WelvaRia.Model
{
    /// <summary>
    /// Json.NET fills these properties from matching JSON keys; a key that is absent leaves its
    /// property at the default (null, 0, false or DateTime.MinValue).
    /// </summary>
    public class LicenseCustom
    {
        public string DeviceId { get; set; }
        public int PrintersQuantity { get; set; }
        public bool IsEnableConstructor { get; set; }
        
        public DateTime StartDate { get; set; }
        
        public DateTime ExpireDate { get; set; }
        
        public bool IsDemo { get; set; }
        public string PurchaseCode { get; set; }

    }
    public partial class CustomLicenseModel
    {
        private readonly ILog _log;
        /// <summary>
        /// Set to an empty LicenseCustom by the constructor; none of the static methods below use
        /// this field.
        /// </summary>
        public LicenseCustom LorvotiaLabelLicense;
        public string LicenseRequest;


        public CustomLicenseModel()
        {
            _log = LogManager.GetLogger(GetType());
            LorvotiaLabelLicense = new LicenseCustom();
        }

        /// <summary>
        /// Turns a request string into a LicenseCustom: Base64 to bytes, bytes to UTF-8 text, text
        /// to JSON. Any exception, including a null or malformed Base64 string or invalid JSON,
        /// yields null with the exception text in errorMessage; otherwise errorMessage stays "OK".
        /// </summary>
        public static LicenseCustom EncryptingLicenseRequest(string licenseRequest, out string errorMessage)
        {
            errorMessage = "OK";
            try
            {
                byte[] data = Convert.FromBase64String(licenseRequest);
                string decodedString = Encoding.UTF8.GetString(data);

                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
                // The plain JsonConvert overload is used here, so the settings built above do not
                // take part.
                return JsonConvert.DeserializeObject<LicenseCustom>(decodedString);

            }
            catch (Exception ex)
            {
                errorMessage = $"Ошибка загрузки запроса лицензии {ex}";
                return null;
            }
        }

        /// <summary>
        /// Returns the licensed printer count only when CheckLicense passes, otherwise 0; if
        /// decoding returns null, reading PrintersQuantity throws and the catch also gives 0.
        /// </summary>
        public static int GetLicensingPrintersQuantity()
        {
            try
            {
                if (CheckLicense(out var errorMessage))
                {
                    // The request is read and decoded again after CheckLicense already did this,
                    // and the error out values are not kept.
                    return EncryptingLicenseRequest(RegistersService.GetRegisterValueByName("LicenseRequest", out var err), out var errr).PrintersQuantity;
                }
                else return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as above, but the fallback is the current time, so the value alone cannot
        /// tell a real start date from a failed check.
        /// </summary>
        public static DateTime GetLicensingStartDate()
        {
            try
            {
                if (CheckLicense(out var errorMessage))
                {
                    return EncryptingLicenseRequest(RegistersService.GetRegisterValueByName("LicenseRequest", out var err), out errorMessage).StartDate;
                }
                else return DateTime.Now;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// On failure it returns default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public static DateTime GetLicensingExpireDate()
        {
            try
            {
                if (CheckLicense(out var errorMessage))
                {
                    return EncryptingLicenseRequest(RegistersService.GetRegisterValueByName("LicenseRequest", out var err), out var errr).ExpireDate;
                }
                else return default;
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Same pattern; a failed check or any exception gives false.
        /// </summary>
        public static bool GetIsDemo()
        {
            try
            {
                if (CheckLicense(out var errorMessage))
                {
                    return EncryptingLicenseRequest(RegistersService.GetRegisterValueByName("LicenseRequest", out var err), out var errr).IsDemo;
                }
                else return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern; a failed check or any exception gives false.
        /// </summary>
        public static bool GetIsConstructorEnable()
        {
            try
            {
                if (CheckLicense(out var errorMessage))
                {
                    return EncryptingLicenseRequest(RegistersService.GetRegisterValueByName("LicenseRequest", out var err), out errorMessage).IsEnableConstructor;
                }
                else return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the request through RegistersService.SaveRequest and hands back its error text.
        /// </summary>
        public static void SaveLicenseRequest(string licenseRequest, out string error)
        {
            RegistersService.SaveRequest(licenseRequest, out var err);
            error = err;
        }

        /// <summary>
        /// Reads the stored request unchanged; the "ok" assigned first is always replaced by the
        /// error text from RegistersService.
        /// </summary>
        public static string GetLicenseRequest(out string error)
        {
            error = "ok";
            var lcRequest = RegistersService.GetRegisterValueByName("LicenseRequest", out var err);
            error = err;
            return lcRequest;
        }

        /// <summary>
        /// Steps run in a fixed order: empty request, expiry, start date, device id and last the
        /// key comparison. The first step that fails sets its message and returns false. Each step
        /// decodes the request again. Example: an ExpireDate of yesterday stops at the expiry step
        /// and never reaches the device id step.
        /// </summary>
        public static bool CheckLicense(out string errorMessage)
        {
            var licenseKeyChecked = false;
            try
            {
                var LicenseRequest = RegistersService.GetRegisterValueByName("LicenseRequest", out var err);
                var LicenseKeyLorvotiaLabel = RegistersService.GetRegisterValueByName("LicenseKey", out var err2);

                // A null or empty request fails before any decoding.
                if (String.IsNullOrEmpty(LicenseRequest))
                {
                    errorMessage = "Лицензия не обнаружена";
                    return false;
                }

                // If decoding fails, it returns null and reading ExpireDate throws; the catch
                // below turns that into false with the exception text in errorMessage.
                if (EncryptingLicenseRequest(LicenseRequest, out var errorMessageDecrypt).ExpireDate < DateTime.Now)
                {
                    errorMessage = "Истек срок действия лицензии ";
                    return licenseKeyChecked;
                }
                // A StartDate later than now fails, and the message includes that date through
                // DateTime.ToString, which uses the current culture.
                if (EncryptingLicenseRequest(LicenseRequest, out var errorMessageDecrypt2).StartDate > DateTime.Now)
                {
                    errorMessage = "Дата активации " + EncryptingLicenseRequest(LicenseRequest, out var _).StartDate.ToString() + " лицензии еще не наступила";
                    return licenseKeyChecked;
                }
                // The decoded DeviceId must equal GetDeviceID exactly, as an ordinal,
                // case-sensitive string comparison.
                if (EncryptingLicenseRequest(LicenseRequest, out var errorMessageDecrypt3).DeviceId != GetDeviceID())
                {
                    errorMessage = "Ошибка проверки deviceId ";
                    return licenseKeyChecked;
                }
                // Every argument is fixed, so EncodeKey gives the same output for the same request
                // string, and the stored key matches only if it was produced from exactly this
                // request. EncodeKey returns "" rather than null, so a null stored key never
                // matches.
                licenseKeyChecked = EncodeKey(LicenseRequest, "LICENSE_PASSWORD_PLACEHOLDER", "LICENSE_SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256) == LicenseKeyLorvotiaLabel;
                errorMessage = "Лицензия активирована";
                return licenseKeyChecked;
            }
            catch (Exception ex)
            {
                errorMessage = $"Ошибка проверки лицензии {ex}";
                return licenseKeyChecked;
            }
        }

        /// <summary>
        /// Checks a pending request stored under "NewLicenseRequest" against a key passed in by the
        /// caller. It applies the expiry and device id checks but not the start date check. Only on
        /// a match is the pending request copied into "LicenseRequest"; the key itself is not
        /// stored by this method.
        /// </summary>
        public static bool CheckNewLicense(string licenseKey, out string errorMessage)
        {
            var licenseKeyChecked = false;
            try
            {
                var LicenseRequest = RegistersService.GetRegisterValueByName("NewLicenseRequest", out var err);

                if (String.IsNullOrEmpty(LicenseRequest))
                {
                    errorMessage = "Лицензия не обнаружена";
                    return false;
                }

                if (EncryptingLicenseRequest(LicenseRequest, out var errorMessageDecrypt).ExpireDate < DateTime.Now)
                {
                    errorMessage = "Истек срок действия лицензии ";
                    return licenseKeyChecked;
                }
                if (EncryptingLicenseRequest(LicenseRequest, out var errorMessageDecrypt3).DeviceId != GetDeviceID())
                {
                    errorMessage = "Ошибка проверки идентификатора устройства";
                    return licenseKeyChecked;
                }
                // The same fixed parameters as in CheckLicense, so a key that passes here also
                // passes the key step there for the copied request.
                licenseKeyChecked = EncodeKey(LicenseRequest, "LICENSE_PASSWORD_PLACEHOLDER", "LICENSE_SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256) == licenseKey;
                errorMessage = "Активация лицензии";

                if (licenseKeyChecked)
                {
                    // The result of this write is not checked; the method still returns true.
                    RegistersService.SetRegisterValueByName("LicenseRequest", LicenseRequest, out var err2);
                }
                else
                {
                    errorMessage = "Ключ не соответствует запросу лицензии ";
                }

                return licenseKeyChecked;
            }
            catch (Exception ex)
            {
                errorMessage = $"Ошибка проверки лицензии {ex}";
                return licenseKeyChecked;
            }
        }

        /// <summary>
        /// Derives a key from pass and the ASCII salt with PasswordDeriveBytes, using the given
        /// hash name and iteration count. It then encrypts the UTF-8 text with Rijndael in CBC mode
        /// and returns Base64. Null or empty text returns "" without encrypting. Example: keySize
        /// 256 asks for 32 key bytes, and a 20-byte text pads to 32 bytes of ciphertext, which is
        /// 44 Base64 characters.
        /// </summary>
        public static string EncodeKey(string ishText, string pass, string sol = "LICENSE_SALT_PLACEHOLDER", string cryptographicAlgorithm = "SHA1", int passIter = 2,
           string initVec = "IV_PLACEHOLDER16", int keySize = 256)
        {
            if (string.IsNullOrEmpty(ishText))
                return "";
            // The IV is the ASCII bytes of initVec; with RijndaelManaged's default 128-bit block
            // it must be exactly 16 bytes, or CreateEncryptor throws.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVec);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(sol);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(ishText);
            PasswordDeriveBytes password = new PasswordDeriveBytes(pass, saltValueBytes, cryptographicAlgorithm, passIter);
            byte[] keyBytes = password.GetBytes(keySize / 8);
            // Only the mode is set, so the block size stays 128 bits and the padding stays PKCS7.
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            byte[] cipherTextBytes = null;

            using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // FlushFinalBlock writes the padded last block, so ToArray must come after
                        // it or the ciphertext would be short.
                        cryptoStream.FlushFinalBlock();
                        cipherTextBytes = memoryStream.ToArray();
                        memoryStream.Close();
                        cryptoStream.Close();
                    }
                }
            }
            symmetricKey.Clear();
            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// The inverse of EncodeKey, and it must get the same pass, salt, hash name, iterations, IV
        /// and key size to return the original text. Null or empty input returns "", and text that
        /// is not valid Base64 throws FormatException.
        /// </summary>
        public static string DecodeKey(string ciphText, string pass, string sol = "LICENSE_SALT_PLACEHOLDER", string cryptographicAlgorithm = "SHA1", int passIter = 2,
            string initVec = "IV_PLACEHOLDER16", int keySize = 256)
        {
            if (string.IsNullOrEmpty(ciphText))
                return "";
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVec);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(sol);
            byte[] cipherTextBytes = Convert.FromBase64String(ciphText);
            PasswordDeriveBytes password = new PasswordDeriveBytes(pass, saltValueBytes, cryptographicAlgorithm, passIter);
            byte[] keyBytes = password.GetBytes(keySize / 8);
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            // Padding only adds bytes, so a buffer as long as the ciphertext always holds the
            // plaintext; byteCount marks how much of it is real.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            int byteCount = 0;
            using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
            {
                using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        byteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                        memoryStream.Close();
                        cryptoStream.Close();
                    }
                }
            }
            symmetricKey.Clear();
            // Only the bytes actually read are decoded, so the unused end of the buffer is not
            // returned.
            return Encoding.UTF8.GetString(plainTextBytes, 0, byteCount);
        }

        /// <summary>
        /// Creates a demo license only when no "LicenseRequest" is stored yet. It builds a request
        /// through CreateLicenseRequestNew with the arguments shown, then stores that request and
        /// its EncodeKey result as the key. This lets a later CheckLicense pass the key comparison
        /// step. Any exception is swallowed.
        /// </summary>
        public static void GenerateDemoLicense()
        {
            try
                {
                    if (String.IsNullOrEmpty(RegistersService.GetRegisterValueByName("LicenseRequest", out var err)))
                    {

                        var newDemoLicense = CreateLicenseRequestNew( 1, DateTime.Now.AddMonths(1), DateTime.Now, true, "8efcd9a2-13eb-454d-b7f9-b64caafa72af");
                        
                    // The fixed parameters are the same ones CheckLicense uses, so this key
                    // matches that check's comparison for the stored request.
                    var codedLicenseRequest = EncodeKey(newDemoLicense, "LICENSE_PASSWORD_PLACEHOLDER", "LICENSE_SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
                    RegistersService.SetRegisterValueByName("LicenseRequest", newDemoLicense, out var error);
                        RegistersService.SetRegisterValueByName("LicenseKey", codedLicenseRequest, out var error2);
                    }
            }
            catch (Exception ex)
            {
            }
            

        }
    }
}
