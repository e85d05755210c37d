using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Standard.Licensing;
using System.ComponentModel.DataAnnotations;
using BraroLin.DraleRa.NetworkConnector;
using Standard.Licensing.Validation;
using DeviceId;
using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
    /// <summary>
    /// Holds no state: apart from the empty constructor, every member is static, so callers use the
    /// type directly and no shared data passes between calls.
    /// </summary>
    public class LicenseService
    {
        public LicenseService()
        {

        }


        /// <summary>
        /// Проверяет валидность лицензии
        /// </summary>
        public static string IsThisLicenseValid(string productID, string publicKey, string pathLicense, string pathAssembly)
        {
            // Reports the outcome as text rather than a flag: "ok" when the file exists, parses
            // and has no validation failures, and otherwise a readable message. The productID and
            // pathAssembly arguments are not read.
            string licenseFileNotFound = "Unable to find license file {0}.";
            string moreInformation = "Please contact your company's IT department or Support at vendor.example.";
            string productKey = "Product";
            string versionKey = "Version";
            string publishDateKey = "Publish Date";

            string productCheck = string.Empty;
            string versionCheck = string.Empty;
            string publishDateCheck = string.Empty;
            string printersCheck = string.Empty;
            string expirationDays = string.Empty;

            try
            {
                // A missing file returns a message here instead of throwing. The path is placed
                // into the {0} slot, and two blank lines separate it from the contact sentence.
                if (!File.Exists(pathLicense))
                {
                    return $"{string.Format(licenseFileNotFound, pathLicense)}{Environment.NewLine}{Environment.NewLine}{moreInformation}";
                }
                else
                {
                    // Reads the whole file as UTF-8 text, and License.Load parses it as license
                    // XML. Malformed XML throws, and the general catch below turns that into the
                    // exception message.
                    var xmlLic = System.IO.File.ReadAllText(pathLicense, Encoding.UTF8);
                    var License = Standard.Licensing.License.Load(xmlLic);

                    List<IValidationFailure> validationFailures = new List<IValidationFailure>();
                    IEnumerable<IValidationFailure> failures;

                    // The "Expiration Days" attribute acts as a switch. The When condition applies
                    // to the ExpirationDate validator before it, so the expiry date is validated
                    // only when this attribute is present and non-empty, while the signature
                    // against publicKey is always checked.
                    string expirationDays1 = License.AdditionalAttributes.Get("Expiration Days");

                    failures = License.Validate()
                        .ExpirationDate()
                        .When(lic => !string.IsNullOrEmpty(expirationDays1))
                        .And()
                        .Signature(publicKey)
                        .AssertValidLicense();

                    // The feature and customer values are read only when validation produced no
                    // failures. They stay in locals, so the returned text depends only on the
                    // failures.
                    if (!failures.Any())
                    {
                        productCheck = License.ProductFeatures.Get(productKey);
                        versionCheck = License.ProductFeatures.Get(versionKey);
                        publishDateCheck = License.ProductFeatures.Get(publishDateKey);

                        string licenseType = License.Type.ToString();
                        DateTime expirationDate = License.Expiration.Date;

                        if (expirationDate != DateTime.MaxValue.Date)
                        {
                          var  daysLeft = Convert.ToInt32(License.Expiration.Subtract(DateTime.UtcNow).TotalDays);
                        }

                        string customerName = License.Customer.Name;
                        string customerEmail = License.Customer.Email;
                        string customerCompany = License.Customer.Company;
                    }
                    validationFailures.AddRange(failures);

                    // Each failure becomes "TypeName: Message", then a newline and its
                    // HowToResolve text, and the entries are joined with newlines. For example,
                    // two failures give two such blocks, one after the other.
                    if (validationFailures.Count > 0)
                    {
                        List<string> validationIssues = new List<string>();
                        foreach (IValidationFailure validationFailure in validationFailures)
                        {
                            validationIssues.Add($"{validationFailure.GetType().Name}: {validationFailure.Message}{Environment.NewLine}{validationFailure.HowToResolve}");
                        }

                        return string.Join(Environment.NewLine, validationIssues);
                    }
                }
            }
            catch (System.IO.FileNotFoundException fEx)
            {
                return fEx.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return "ok";
        }

        /// <summary>
        /// Проверка лицензии в реестре
        /// </summary>
        public static bool CheckScriptLicense(out NetworkError error)
        {

            // error starts as OK, but LoadScriptLicense replaces it right away, so the value seen
            // after a successful load is the one that method set.
            error = new NetworkError() { Error = "OK", ErrorCode = 0 };
            try
            {

                // Reads the stored "ScriptsLicense" entry. A non-zero code from the loader is
                // wrapped as code 1, with the loader's text appended after a fixed prefix.
                Standard.Licensing.License licObj = LoadScriptLicense(out error);
                if (error.ErrorCode != 0)
                {
                    error = new NetworkError() { ErrorCode = 1, Error = "Ошибка загрузки лицензии: " + error.Error };
                    return false;
                }


                string finPr = licObj.AdditionalAttributes.Get("FingerPrint");
                string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();

                // The checks run in a fixed order: first the product name must be exactly
                // "DesignerScripts", then the fingerprint, then the expiry. Each of these failures
                // uses code 2, so callers can tell them apart only by the text.
                string product = licObj.ProductFeatures.Get("Product");

                if (product != "DesignerScripts")
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой продукт" };
                    return false;
                }

                // Compares exact strings. A license without a "FingerPrint" attribute gives null,
                // which never equals a device ID string, so the check fails.
                if (finPrNew != finPr)
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой ПК" };
                    return false;
                }

                // Expiration is compared with the local clock (DateTime.Now). A license whose
                // Expiration is earlier than the current moment is rejected.
                if (licObj.Expiration < DateTime.Now)
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Истек срок действия лицензии, активна до: " + licObj.Expiration.ToString() };
                    return false;
                }

                error = new NetworkError() { Error = "OK", ErrorCode = 0 };
                return true;

            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// Проверка лицензии в реестре
        /// </summary>
        public static bool CheckLicense(out NetworkError error)
        {

            try
            {

                // Uses the "NLELicense" entry and the same load, fingerprint and expiry sequence
                // as CheckScriptLicense, but without the product-name test.
                Standard.Licensing.License licObj = LoadLicense(out error);
                if (error.ErrorCode != 0)
                {
                    error = new NetworkError() { ErrorCode = 1, Error = "Ошибка загрузки лицензии: " + error.Error };
                    return false;
                }


                string finPr = licObj.AdditionalAttributes.Get("FingerPrint");
                string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
                if (finPrNew != finPr)
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой ПК" };
                    return false;
                }

                if (licObj.Expiration < DateTime.Now)
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Истек срок действия лицензии, активна до: " + licObj.Expiration.ToString() };
                    return false;
                }

                error = new NetworkError() { Error = "OK", ErrorCode = 0 };
                return true;

            }
            catch (Exception e2x)
            {
                error = new NetworkError() { Error = e2x.Message, ErrorCode = 500 };
                return false;
            }

        }

        /// <summary>
        /// Проверка срока действия лицензии
        /// </summary>
        public static bool CheckLicenseTime(out string message)
        {
            // The result is reported only through message and the returned flag. message stays
            // "OK" on success and also when an exception reaches the catch.
            message = "OK";
            try
            {
                NetworkError error;
                // The NetworkError from LoadLicense is used only to detect a load failure. Its
                // text is not passed on, and a fixed message about the missing product license is
                // returned instead.
                Standard.Licensing.License licObj = LoadLicense(out error);
                if (error.ErrorCode != 0)
                {
                    error = new NetworkError() { ErrorCode = 1, Error = "Ошибка загрузки лицензии: " + error.Error };
                    message = "Лицензия на продукт не обнаружена, для приобретения обращайтесь sales@vendor.example";
                    return false;
                }


                string finPr = licObj.AdditionalAttributes.Get("FingerPrint");
                string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
                // A fingerprint mismatch and an expired license each produce their own message,
                // and the expiry date is shown in the expired case.
                if (finPrNew != finPr)
                {
                    message = "Обнаруженая лицензия не соответствует ПК, для приобретения обращайтесь sales@vendor.example";
                    return false;
                }

                if (licObj.Expiration < DateTime.Now)
                {
                    message = "Срок действия лицензии истек " + licObj.Expiration.ToString() + " для приобретения обращайтесь sales@vendor.example";
                    return false;
                }

                // Reached only when the license has not yet expired. A license expiring within one
                // month also returns false, with a renewal message. For example, an Expiration 10
                // days ahead fails here, while one two months ahead passes and returns true.
                if (licObj.Expiration < DateTime.Now.AddMonths(1))
                {
                    message = "Срок действия лицензии истекает " + licObj.Expiration.ToString() + " для продления обращайтесь sales@vendor.example";
                    return false;
                }

                return true;

            }
            catch (Exception)
            {

                return false;
            }

        }

        public static bool CheckPrintLicense(string printerName, out NetworkError error)
        {
            try
            {
                // Codes in this method: 1 for a load failure, 2 for a fingerprint mismatch and 3
                // for an expired license. Later, 1 is used again for a manufacturer mismatch, 2
                // for a serial mismatch and 500 for exceptions, including ones from CheckRules.
                error = new NetworkError() { Error = "OK", ErrorCode = 0 };
                Standard.Licensing.License licObj = LoadLicense(out error);
                if (error.ErrorCode != 0)
                {
                    error = new NetworkError() { ErrorCode = 1, Error = "Ошибка загрузки лицензии: " + error.Error };
                    return false;
                }


                string finPr = licObj.AdditionalAttributes.Get("FingerPrint");
                string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
                if (finPrNew != finPr)
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой ПК" };
                    return false;
                }

                if (licObj.Expiration < DateTime.Now)
                {
                    error = new NetworkError() { ErrorCode = 3, Error = "Истек срок действия лицензии, активна до: " + licObj.Expiration.ToString() };
                    return false;
                }

                // Printer rules are enforced only when the license has a non-empty
                // "AdditionalRules" feature. Without it, any printer passes once the fingerprint
                // and expiry checks succeed. The "LicenseKey" feature is the serial number that a
                // printer may have to match.
                string csvAddRules = licObj.ProductFeatures.Get("AdditionalRules");
                string serial = licObj.ProductFeatures.Get("LicenseKey");
                if (!string.IsNullOrEmpty(csvAddRules))
                {

                    // Looks up the printer by its name. Its VID and Serial are compared with the
                    // rule values below.
                    var prnInfo = Util.BSmart.SimplePrinterInfo.GetPrinterInfoByName(printerName);

                    List<LorvotiaLabelPrinting.Model.NleRule> rules;
                    // If CheckRules fails, the error it produced (code 500 with the exception
                    // message) is returned as is.
                    if (!CheckRules(csvAddRules, out rules, out error))
                    {
                        return false;
                    }

                    // chkvidCount counts "CheckSerial" rules whose value is exactly "1".
                    // chkSerialCount counts "CheckVID" rules whose value differs from the
                    // printer's VID. The names are used as they stand, and the tests below rely on
                    // what each one counts.
                    int chkvidCount = rules.Where(r => r.Command == "CheckSerial" && r.Value == "1").Count();
                    int chkSerialCount = rules.Where(r => r.Command == "CheckVID" & r.Value != prnInfo.VID).Count();

                    // If any CheckVID rule differs from the printer, only the first CheckVID rule
                    // decides. Example: with "CheckVID=X1;CheckSerial=1" and a printer whose VID
                    // is "X2", the count is 1, curVid is "X1", and the method returns code 1.
                    if (chkSerialCount > 0)
                    {
                        string curVid = rules.Where(r => r.Command == "CheckVID").FirstOrDefault().Value;
                        if (curVid != prnInfo.VID)
                        {
                            error.ErrorCode = 1;
                            error.Error = "Принтер не прошел проверку лицензирования по производителю";
                            return false;
                        }
                    }

                    // When a "CheckSerial=1" rule is present, the license's LicenseKey must equal
                    // the printer's Serial exactly. If it does not, the method returns code 2.
                    if (chkvidCount > 0)
                    {
                        if (serial != prnInfo.Serial)
                        {
                            error.ErrorCode = 2;
                            error.Error = "Серийный номер не прошел проверку лицензирования";
                            return false;
                        }
                    }

                }

                return true;



            }
            catch (Exception e2x)
            {
                error = new NetworkError() { Error = e2x.Message, ErrorCode = 500 };
                return false;
            }

        }

        /// <summary>
        /// Parses text of the form "Command=Value;Command=Value" into rules. Parts are not trimmed,
        /// and anything after a second '=' is dropped, so "a=b=c" gives Command "a" and Value "b".
        /// </summary>
        private static bool CheckRules(string addRules, out List<LorvotiaLabelPrinting.Model.NleRule> nleRules, out NetworkError error)
        {
            nleRules = new List<LorvotiaLabelPrinting.Model.NleRule>();
            error = new NetworkError() { ErrorCode = 0, Error = "OK" };

            // An empty or null rule string gives an empty list and success, so callers receive no
            // rules rather than an error.
            if (string.IsNullOrEmpty(addRules)) //правил нет.... ну и ладно...
            {
                return true;
            }

            try
            {
                // An entry without '=' makes index [1] go out of range. This includes the empty
                // entry left by a trailing ';': "CheckVID=A;" fails on its second entry. The catch
                // then reports code 500, and nleRules keeps the rules parsed before that entry.
                string[] arrRules = addRules.Split(';');
                foreach (var ar in arrRules)
                {
                    string cmd = ar.Split('=')[0];
                    string val = ar.Split('=')[1];

                    nleRules.Add(new LorvotiaLabelPrinting.Model.NleRule { Command = cmd, Value = val });
                }

                return true;
            }
            catch (Exception e2x)
            {
                error = new NetworkError { Error = e2x.Message, ErrorCode = 500 };
                return false;
            }

        }

        /// <summary>
        /// Only reads and parses the stored license. Signature and expiry are not validated here,
        /// and callers do their own fingerprint and date checks on the returned object.
        /// </summary>
        public static Standard.Licensing.License LoadLicense(out NetworkError error)
        {
            try
            {
                error = new NetworkError() { ErrorCode = 0, Error = "OK" };
                string licB64;
                string message;

                // The message output of RegistersService is not inspected. Only a null value
                // counts as "not found", which gives code 1 and a null license.
                licB64 = RegistersService.GetRegisterValueByName("NLELicense", out message);

                if (licB64 != null)
                {
                    // The stored value is Base64 of the license XML, as written by the activation
                    // methods. Bad Base64 or bad XML throws and is reported as code 2 with a null
                    // result.
                    return Standard.Licensing.License.Load(Util.ExtMethods.DecodeBase64(licB64));
                }
                else
                {
                    error = new NetworkError() { Error = "Лицензия не найдена", ErrorCode = 1 };
                    return null;
                }
            }
            catch (Exception e2x)
            {
                error = new NetworkError() { ErrorCode = 2, Error = e2x.Message };
                return null;
            }

        }
        /// <summary>
        /// Matches LoadLicense line for line, except that it reads the "ScriptsLicense" entry.
        /// </summary>
        public static Standard.Licensing.License LoadScriptLicense(out NetworkError error)
        {
            try
            {
                error = new NetworkError() { ErrorCode = 0, Error = "OK" };
                string licB64;
                string message;

                licB64 = RegistersService.GetRegisterValueByName("ScriptsLicense", out message);

                if (licB64 != null)
                {
                    return Standard.Licensing.License.Load(Util.ExtMethods.DecodeBase64(licB64));
                }
                else
                {
                    error = new NetworkError() { Error = "Лицензия не найдена", ErrorCode = 1 };
                    return null;
                }
            }
            catch (Exception e2x)
            {
                error = new NetworkError() { ErrorCode = 2, Error = e2x.Message };
                return null;
            }

        }

      
        public static bool IsScriptLicenseFileValid(string productID, string publicKey, string pathLicense, out NetworkError error)
        {
            // Codes in this method: 0 with a success text, 1 for a missing file, 2 for validation
            // failures or a fingerprint mismatch, 3 for FileNotFoundException, and 4 for an
            // expired license or any other exception.
            error = new NetworkError() { ErrorCode = 0, Error = "Лицензия успешно активирована" };
            string licenseFileNotFound = "Unable to find license file {0}.";
            string moreInformation = "Please contact your company's IT department or Support at vendor.example.";
            string productKey = "Product";
            string versionKey = "Version";
            string publishDateKey = "Publish Date";
            string printersKey = "Printers";
            string expirationDays = "Expiration Days";
            
            string productCheck = string.Empty;
            string versionCheck = string.Empty;
            string publishDateCheck = string.Empty;
            string printersCheck = string.Empty;
            string expirationDays1 = string.Empty;
            

            try
            {
                if (!File.Exists(pathLicense))
                {
                    error.ErrorCode = 1;
                    error.Error = "Файл лицензии не найден" + $"{string.Format(licenseFileNotFound, pathLicense)}{Environment.NewLine}{Environment.NewLine}{moreInformation}";
                    return false;
                }
                else
                {
                    var xmlLic = System.IO.File.ReadAllText(pathLicense, Encoding.UTF8);
                    var License = Standard.Licensing.License.Load(xmlLic);

                    List<IValidationFailure> validationFailures = new List<IValidationFailure>();
                    IEnumerable<IValidationFailure> failures;

                    // As in the other validators, the expiry date is validated only when the
                    // license carries a non-empty "Expiration Days" attribute, and the signature
                    // is always checked against publicKey.
                    string expirationDays2 = License.AdditionalAttributes.Get(expirationDays);

                    failures = License.Validate()
                        .ExpirationDate()
                        .When(lic => !string.IsNullOrEmpty(expirationDays2))
                        .And()
                        .Signature(publicKey)
                        .AssertValidLicense();

                    if (!failures.Any())
                    {
                        productCheck = License.ProductFeatures.Get(productKey);
                        versionCheck = License.ProductFeatures.Get(versionKey);
                        // int.Parse throws when the "Printers" feature is missing or not numeric.
                        // The general catch then returns code 4, so a correctly signed license
                        // without a numeric Printers feature is not activated.
                        int maxNumberOfPrinters = int.Parse(License.ProductFeatures.Get(printersKey));
                        publishDateCheck = License.ProductFeatures.Get(publishDateKey);

                        string licenseType = License.Type.ToString();
                        DateTime expirationDate = License.Expiration.Date;

                        if (expirationDate != DateTime.MaxValue.Date)
                        {
                            var daysLeft = Convert.ToInt32(License.Expiration.Subtract(DateTime.UtcNow).TotalDays);
                        }

                        string maxNumberOfPrinters2 = License.Quantity.ToString();

                        string customerName = License.Customer.Name;
                        string customerEmail = License.Customer.Email;
                        string customerCompany = License.Customer.Company;
                    }
                    validationFailures.AddRange(failures);

                    if (validationFailures.Count > 0)
                    {
                        List<string> validationIssues = new List<string>();
                        foreach (IValidationFailure validationFailure in validationFailures)
                        {
                            validationIssues.Add($"{validationFailure.GetType().Name}: {validationFailure.Message}{Environment.NewLine}{validationFailure.HowToResolve}");
                        }

                        // All failure descriptions are joined into one error text with code 2, and
                        // nothing is stored.
                        error = new NetworkError() { Error = string.Join(Environment.NewLine, validationIssues), ErrorCode = 2 };
                        return false;
                    }

                    string prodId = License.ProductFeatures.Get("Product");

                    string finPr = License.AdditionalAttributes.Get("FingerPrint");
                    string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
                    if (finPrNew != finPr)
                    {
                        error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой ПК" };
                        return false;
                    }

                    // This local-time expiry check runs even when "Expiration Days" is absent and
                    // the library skipped its own date check.
                    if (License.Expiration < DateTime.Now)
                    {
                        error = new NetworkError() { ErrorCode = 4, Error = "Истек срок действия лицензии, активна до: " + License.Expiration.ToString() };
                        return false;
                    }

                    // Stores Base64 of the exact file text, which LoadScriptLicense decodes later.
                    // No product test is made here, so any license that passes the checks is
                    // stored under "ScriptsLicense".
                    var licB64 = Util.ExtMethods.EncodeBase64(xmlLic);
                    string message;
                    RegistersService.SetRegisterValueByName("ScriptsLicense", licB64, out message);

                }
            }
            catch (System.IO.FileNotFoundException fEx)
            {
                error.ErrorCode = 3;
                error.Error = fEx.Message;
               
                return false;
            }
            catch (Exception ex)
            {
                error.ErrorCode = 4;
                error.Error = ex.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Проверяет валидность лицензии
        /// </summary>
        public static bool IsLicenseFileValid(string productID, string publicKey, string pathLicense, out NetworkError error)
        {
            // Unlike the other file activator, the signing key and product come from the database
            // rather than from the arguments. The Product Identity attribute selects a product
            // record, and its PublicKey is used for the signature check.
            error = new NetworkError() { ErrorCode = 0, Error = "Лицензия успешно активирована" };
            string licenseFileNotFound = "Unable to find license file {0}.";
            string moreInformation = "Please contact your company's IT department or Support at vendor.example.";
            string productKey = "Product";
            string versionKey = "Version";
            string publishDateKey = "Publish Date";
            string printersKey = "Printers";
            string productIdKey = "Product Identity";
            string expirationDays = "Expiration Days";

            string productCheck = string.Empty;
            string versionCheck = string.Empty;
            string publishDateCheck = string.Empty;
            string printersCheck = string.Empty;
            string expirationDays1 = string.Empty;

            try
            {
                if (!File.Exists(pathLicense))
                {
                    error.ErrorCode = 1;
                    error.Error = "Файл лицензии не найден" + $"{string.Format(licenseFileNotFound, pathLicense)}{Environment.NewLine}{Environment.NewLine}{moreInformation}";
                    return false;
                }
                else
                {
                    var xmlLic = System.IO.File.ReadAllText(pathLicense, Encoding.UTF8);
                    var License = Standard.Licensing.License.Load(xmlLic);

                    // FROM LICENSE GET PRODUCT ID

                    CsmDatabaseContext csmContext = new CsmDatabaseContext();
                    var productIdString = License.AdditionalAttributes.Get(productIdKey);
                    // Matches a product by comparing the text of its Id with the attribute. If
                    // there is no match, or the attribute is missing, prod is null and the next
                    // line throws, which the general catch reports as code 4.
                    var prod = csmContext.NleProducts.Where(p => p.Id.ToString() == productIdString).FirstOrDefault();
                    // The incoming productID and publicKey arguments are overwritten here, so
                    // their passed-in values have no effect on validation.
                    productID = prod.Id;
                    publicKey = prod.PublicKey;


                    List<IValidationFailure> validationFailures = new List<IValidationFailure>();
                    IEnumerable<IValidationFailure> failures;

                    string expirationDays2 = License.AdditionalAttributes.Get(expirationDays);

                    failures = License.Validate()
                        .ExpirationDate()
                        .When(lic => !string.IsNullOrEmpty(expirationDays2))
                        .And()
                        .Signature(publicKey)
                        .AssertValidLicense();

                    if (!failures.Any())
                    {
                        productCheck = License.ProductFeatures.Get(productKey);
                        versionCheck = License.ProductFeatures.Get(versionKey);
                        // As in IsScriptLicenseFileValid, a missing or non-numeric "Printers"
                        // feature throws and ends the method with code 4.
                        int maxNumberOfPrinters = int.Parse(License.ProductFeatures.Get(printersKey));
                        publishDateCheck = License.ProductFeatures.Get(publishDateKey);

                        string licenseType = License.Type.ToString();
                        DateTime expirationDate = License.Expiration.Date;

                        if (expirationDate != DateTime.MaxValue.Date)
                        {
                            var daysLeft = Convert.ToInt32(License.Expiration.Subtract(DateTime.UtcNow).TotalDays);
                        }

                        string maxNumberOfPrinters2 = License.Quantity.ToString();

                        string customerName = License.Customer.Name;
                        string customerEmail = License.Customer.Email;
                        string customerCompany = License.Customer.Company;
                    }
                    validationFailures.AddRange(failures);

                    if (validationFailures.Count > 0)
                    {
                        List<string> validationIssues = new List<string>();
                        foreach (IValidationFailure validationFailure in validationFailures)
                        {
                            validationIssues.Add($"{validationFailure.GetType().Name}: {validationFailure.Message}{Environment.NewLine}{validationFailure.HowToResolve}");
                        }

                        // A failed signature or expiry validation returns code 2 with the joined
                        // failure descriptions, before the device and date checks.
                        error = new NetworkError() { Error = string.Join(Environment.NewLine, validationIssues), ErrorCode = 2 };
                        return false;
                    }

                    string prodId = License.ProductFeatures.Get(productKey);

                    string finPr = License.AdditionalAttributes.Get("FingerPrint");
                    string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
                    if (finPrNew != finPr)
                    {
                        error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой ПК" };
                        return false;
                    }

                    // Local-time expiry check with code 4. It applies even when the library's date
                    // validation was skipped.
                    if (License.Expiration < DateTime.Now)
                    {
                        error = new NetworkError() { ErrorCode = 4, Error = "Истек срок действия лицензии, активна до: " + License.Expiration.ToString() };
                        return false;
                    }

                    // The stored value is Base64 of the original file text, in the same form that
                    // LoadLicense and LoadScriptLicense decode.
                    var licB64 = Util.ExtMethods.EncodeBase64(xmlLic);


                    // The product record's ProductNum chooses the storage entry: 2 goes to
                    // "NLELicense", 6 goes to "ScriptsLicense", and any other value returns code 5
                    // without storing anything, even though all the earlier checks passed.
                    if (prod.ProductNum == 2)
                        {
                            string message;
                            RegistersService.SetRegisterValueByName("NLELicense", licB64, out message);
                        }
                       else if (prod.ProductNum == 6)
                        {
                            string message;
                            RegistersService.SetRegisterValueByName("ScriptsLicense", licB64, out message);
                        }
                        else
                        {
                            error = new NetworkError() { ErrorCode = 5, Error = "Лицензия не соответствует поддерживаевым продуктам" };
                            return false;
                        }
                }
            }
            catch (System.IO.FileNotFoundException fEx)
            {
                error.ErrorCode = 3;
                error.Error = fEx.Message;
                return false;
            }
            catch (Exception ex)
            {
                error.ErrorCode = 4;
                error.Error = ex.Message;
                return false;
            }

            return true;
        }



        /// <summary>
        /// Проверяет валидность лицензии
        /// </summary>
        public static bool IsLicense64Valid(string productID, string publicKey, string xmlLicense, out NetworkError error)
        {
            // Takes license XML already encoded as Base64, not a file path. Success keeps code 0
            // with the success text. Failures give 1 for validation, 2 for a fingerprint mismatch
            // or FileNotFoundException, 4 for an expired license, and 3 for other exceptions.
            error = new NetworkError() { ErrorCode = 0, Error = "Лицензия успешно активирована" };
            string productKey = "Product";
            string versionKey = "Version";
            string AdditionalRulesKey = "AdditionalRules";
            string publishDateKey = "Publish Date";
            string expirationDays = "Expiration Days";

            try
            {

                // Decodes the argument before parsing it. Invalid Base64 or XML throws and ends in
                // the general catch with code 3.
                var License = Standard.Licensing.License.Load(Util.ExtMethods.DecodeBase64(xmlLicense));

                List<IValidationFailure> validationFailures = new List<IValidationFailure>();
                IEnumerable<IValidationFailure> failures;

                string expirationDays1 = License.AdditionalAttributes.Get(expirationDays);

                failures = License.Validate()
                    .ExpirationDate()
                    .When(lic => !string.IsNullOrEmpty(expirationDays1))
                    .And()
                    .Signature(publicKey)
                    .AssertValidLicense();

                if (!failures.Any())
                {
                    var productCheck = License.ProductFeatures.Get(productKey);
                    var versionCheck = License.ProductFeatures.Get(versionKey);
                    // The AdditionalRules value is only read into a local here. It stays inside
                    // the stored license text, and CheckPrintLicense later reads it from there.
                    var additionalRules = License.ProductFeatures.Get(AdditionalRulesKey);

                    var publishDateCheck = License.ProductFeatures.Get(publishDateKey);


                    string licenseType = License.Type.ToString();
                    DateTime expirationDate = License.Expiration.Date;

                    if (expirationDate != DateTime.MaxValue.Date)
                    {
                        var daysLeft = Convert.ToInt32(License.Expiration.Subtract(DateTime.UtcNow).TotalDays);
                    }

                    string maxNumberOfPrinters2 = License.Quantity.ToString();

                    string customerName = License.Customer.Name;
                    string customerEmail = License.Customer.Email;
                    string customerCompany = License.Customer.Company;
                }
                validationFailures.AddRange(failures);

                if (validationFailures.Count > 0)
                {
                    List<string> validationIssues = new List<string>();
                    foreach (IValidationFailure validationFailure in validationFailures)
                    {
                        validationIssues.Add($"{validationFailure.GetType().Name}: {validationFailure.Message}{Environment.NewLine}{validationFailure.HowToResolve}");
                    }

                    // The error is first built with code 2, but the following lines set the code
                    // to 1, so validation failures from this method report code 1.
                    error = new NetworkError() { Error = string.Join(Environment.NewLine, validationIssues), ErrorCode = 2 };
                    error.Error = string.Join(Environment.NewLine, validationIssues);
                    error.ErrorCode = 1;
                    return false;
                }

                string prodId = License.ProductFeatures.Get(productKey);

                string finPr = License.AdditionalAttributes.Get("FingerPrint");
                string finPrNew = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
                if (finPrNew != finPr)
                {
                    error = new NetworkError() { ErrorCode = 2, Error = "Ошибка лицензирования :лицензия выдана на другой ПК" };
                    return false;
                }

                if (License.Expiration < DateTime.Now)
                {
                    error = new NetworkError() { ErrorCode = 4, Error = "Истек срок действия лицензии, активна до: " + License.Expiration.ToString() };
                    return false;
                }


                    // productID picks the storage entry by exact match with one of two fixed
                    // identifiers. The Base64 text is stored as given, without re-encoding,
                    // because LoadLicense and LoadScriptLicense decode it. For any other
                    // productID, nothing is stored, yet the method still returns true.
                    if (productID == "3aa6d1a6-f224-4f8e-b936-bef58a092acb")
                    {
                        string message;
                        RegistersService.SetRegisterValueByName("NLELicense", xmlLicense, out message);
                    }
                    else if (productID == "08de395b-bb36-47a5-80b9-0763e65063e3")
                    {
                        string message;
                        RegistersService.SetRegisterValueByName("ScriptsLicense", xmlLicense, out message);
                    }


            }
            catch (System.IO.FileNotFoundException fEx)
            {
                error.ErrorCode = 2;
                error.Error = fEx.Message;
                return false;
            }
            catch (Exception ex)
            {
                error.ErrorCode = 3;
                error.Error = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the product id and public key with a single space. For example, "P1" and "K1" give
        /// "P1 K1". The two methods below produce the same output.
        /// </summary>
        internal static string FormatProductKey(string productId, string keyPublic)
        {
            return productId + " " + keyPublic;
        }

        /// <summary>
        /// Same output as FormatProductKey for the same arguments.
        /// </summary>
        internal static string FormatScriptProductKey(string productId, string keyPublic)
        {
            return productId + " " + keyPublic;
        }

        /// <summary>
        /// Same output as FormatProductKey for the same arguments.
        /// </summary>
        internal static string FormatLicenseProductKey(string productId, string keyPublic)
        {
            return productId + " " + keyPublic;
        }
    }
}
