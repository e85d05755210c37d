/*
 * Drives LicenseService, CustomLicenseModel and related helpers against a new database that the
 * constructor makes before each test. LicenceXml builds licences either with a placeholder
 * signature or with one made by a key created in the test. Each test asserts a refusal together
 * with its error code or message. Stored values are written through RegistersService under names
 * such as NLELicense, LicenseRequest and CompanyInfo, mostly Base64-encoded, and the checks read
 * them back from there. PrinterLicenceTests needs no database and reaches the private rule parser
 * by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml.Linq;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Model;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;
using BraroLin.DraleRa.NetworkConnector;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.Util.Tsc;
using BraroLin.Licensing;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using StandInServer;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    /// <summary>
    /// The licence checks, from behind them: no licence here is signed with a product key, so
    /// each check must refuse, with its reason.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>
        /// Placed in each licence's Product Identity attribute and passed to IsLicense64Valid.
        /// </summary>
        private const string DesignerId = "3aa6d1a6-f224-4f8e-b936-bef58a092acb";
        private const string DesignerKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEzGoapxEMDGE2MMej7DRkY6my0NrHu2MmfUX1lUb1PUcJhkfLOHD9g979st403L0hiLZwIVQbbctw5NOACrYHlw==";
        private const string ScriptsKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEDQIAXV9plunQFsvPEC2B7XrGDG/fjmT+VoLpi6dZoP5UybsTCDtEzZ4RnjGfh3v+Q+UGWxGGKpgVhCktcACBGg==";

        public LicensingTests()
        {
            // Each test begins on a newly created database file, so values stored by one test
            // never reach another; test parallelization is disabled, so no two tests use the file
            // at once.
            Database.Fresh();
        }

        /// <summary>
        /// A licence in the program's format, signed with a key made here (or with none).
        /// </summary>
        internal static string LicenceXml(string fingerPrint, DateTime expiration, string serial = "SN-1", AsymmetricKeyParameter signingKey = null)
        {
            // Expiration is written in UTC as RFC 1123 text; the serial argument becomes the
            // LicenseKey feature.
            var xml = new XElement("License",
                new XElement("Type", "Standard"),
                new XElement("Expiration", expiration.ToUniversalTime().ToString("R")),
                new XElement("Quantity", "1"),
                new XElement("Customer", new XElement("Name", "Тест"), new XElement("Company", "ООО Тест"), new XElement("Email", "t@example.org")),
                new XElement("LicenseAttributes",
                    new XElement("Attribute", new XAttribute("name", "FingerPrint"), fingerPrint),
                    new XElement("Attribute", new XAttribute("name", "Product Identity"), DesignerId)),
                new XElement("ProductFeatures",
                    new XElement("Feature", new XAttribute("name", "Product"), "Designer"),
                    new XElement("Feature", new XAttribute("name", "Printers"), "1"),
                    new XElement("Feature", new XAttribute("name", "LicenseKey"), serial)));
            // Without a key the signature is Base64 of fixed text, so the file checks fail with
            // InvalidSignatureValidationFailure.
            string signature = Convert.ToBase64String(Encoding.UTF8.GetBytes("подпись, которой нет"));
            if (signingKey != null)
            {
                var signer = SignerUtilities.GetSigner("SHA256withECDSA");
                signer.Init(true, signingKey);
                // The signed bytes are the unformatted XML before the Signature element is added.
                byte[] data = Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting));
                signer.BlockUpdate(data, 0, data.Length);
                signature = Convert.ToBase64String(signer.GenerateSignature());
            }
            xml.Add(new XElement("Signature", signature));
            return xml.ToString();
        }

        private static string TempFile(string text)
        {
            // Writes the text to a new temp file and returns its path for the file checks.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [DatabaseFact]
        public void NothingStoredIsRefused()
        {
            // On an empty database the loads return null and the checks false; the plain checks
            // give ErrorCode 1, while the script check reports a load error.
            Assert.Null(LicenseService.LoadLicense(out var error));
            Assert.Equal("Лицензия не найдена", error.Error);
            Assert.False(LicenseService.CheckLicense(out error));
            Assert.Equal(1, error.ErrorCode);
            Assert.False(LicenseService.CheckPrintLicense("TSC TE200", out error));
            Assert.Equal(1, error.ErrorCode);
            Assert.Null(LicenseService.LoadScriptLicense(out error));
            Assert.False(LicenseService.CheckScriptLicense(out error));
            Assert.StartsWith("Ошибка загрузки лицензии", error.Error);
            Assert.False(LicenseService.CheckLicenseTime(out string message));
            Assert.Contains("не обнаружена", message);
        }

        [DatabaseFact]
        public void LicenceFilesAreChecked()
        {
            // A new GUID file name in the temp folder, so the file does not exist.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");
            Assert.False(LicenseService.IsLicenseFileValid("<product-id>", DesignerKey, missing, out var error));
            Assert.StartsWith("Файл лицензии не найден", error.Error);
            Assert.False(LicenseService.IsScriptLicenseFileValid("", ScriptsKey, missing, out error));
            Assert.Equal(1, error.ErrorCode);
            // IsThisLicenseValid returns its reason as a string instead of through an out error.
            Assert.StartsWith("Unable to find license file", LicenseService.IsThisLicenseValid("", DesignerKey, missing, ""));

            string notLicence = TempFile("это не лицензия");
            Assert.False(LicenseService.IsLicenseFileValid("<product-id>", DesignerKey, notLicence, out error));
            // Content that is not a licence gives ErrorCode 4; a well-formed licence with the
            // placeholder signature gives 2, with the signature failure in the text.
            Assert.Equal(4, error.ErrorCode);

            string forged = TempFile(LicenceXml(CustomLicenseModel.GetDeviceID(), DateTime.Now.AddYears(1)));
            Assert.False(LicenseService.IsLicenseFileValid("<product-id>", DesignerKey, forged, out error));
            Assert.Equal(2, error.ErrorCode);
            Assert.Contains("InvalidSignatureValidationFailure", error.Error);
            Assert.False(LicenseService.IsScriptLicenseFileValid("", ScriptsKey, forged, out error));
            Assert.Contains("InvalidSignatureValidationFailure", error.Error);
            Assert.Contains("InvalidSignatureValidationFailure", LicenseService.IsThisLicenseValid("", DesignerKey, forged, ""));
            // The Base64 form of the same forged licence fails with ErrorCode 1 instead.
            Assert.False(LicenseService.IsLicense64Valid(DesignerId, DesignerKey, File.ReadAllText(forged).EncodeBase64(), out error));
            Assert.Equal(1, error.ErrorCode);

            // Failed checks store nothing: no licence loads, and the ScriptsLicense register stays
            // empty.
            Assert.Null(LicenseService.LoadLicense(out error));
            Assert.Equal("", RegistersService.GetRegisterValueByName("ScriptsLicense", out _));
        }

        [DatabaseFact]
        public void StoredLicenceForAnotherDeviceOrExpiredIsRefused()
        {
            // What CheckLicense reports here is the device mismatch, even though the signature is
            // also the placeholder.
            RegistersService.SetRegisterValueByName("NLELicense", LicenceXml("другой-компьютер", DateTime.Now.AddYears(1)).EncodeBase64(), out _);
            Assert.False(LicenseService.CheckLicense(out var error));
            Assert.Contains("на другой ПК", error.Error);
            Assert.False(LicenseService.CheckPrintLicense("TSC TE200", out error));
            // The print check on this stored licence gives ErrorCode 2, where the empty database
            // gave 1.
            Assert.Equal(2, error.ErrorCode);

            // Right device but expired a day ago: both checks report expiry.
            RegistersService.SetRegisterValueByName("NLELicense", LicenceXml(CustomLicenseModel.GetDeviceID(), DateTime.Now.AddDays(-1)).EncodeBase64(), out _);
            Assert.False(LicenseService.CheckLicense(out error));
            Assert.StartsWith("Истек срок действия лицензии", error.Error);
            Assert.False(LicenseService.CheckLicenseTime(out string message));
            Assert.StartsWith("Срок действия лицензии истек", message);
        }

        [DatabaseFact]
        public void DemoLicenceForThisDevice()
        {
            // Stores a demo licence for this device that CustomLicenseModel.CheckLicense accepts.
            CustomLicenseModel.GenerateDemoLicense();

            Assert.True(CustomLicenseModel.CheckLicense(out string message), message);
            Assert.Equal(1, CustomLicenseModel.GetLicensingPrintersQuantity());
            Assert.True(CustomLicenseModel.GetIsDemo());
            Assert.False(CustomLicenseModel.GetIsConstructorEnable());
            // The demo runs for about a month: the range allows from 27 days up to one calendar
            // month from now.
            Assert.InRange(CustomLicenseModel.GetLicensingExpireDate(), DateTime.Now.AddDays(27), DateTime.Now.AddMonths(1));
            // The start date is set at generation, so it falls within the last five minutes.
            Assert.InRange(CustomLicenseModel.GetLicensingStartDate(), DateTime.Now.AddMinutes(-5), DateTime.Now);
            // A request from GetLicenseRequest passed through EncryptingLicenseRequest gives back
            // an object whose DeviceId is this device's.
            Assert.Equal(CustomLicenseModel.GetDeviceID(), CustomLicenseModel.EncryptingLicenseRequest(CustomLicenseModel.GetLicenseRequest(out _), out _).DeviceId);
        }

        [DatabaseFact]
        public void RequestsAndKeysAreChecked()
        {
            string request = CustomLicenseModel.CreateLicenseRequestNew(5, DateTime.Now.AddYears(1), DateTime.Now, false, "code");
            CustomLicenseModel.SaveLicenseRequest(request, out _);
            // A wrong key is refused, and the LicenseRequest register reads null afterwards.
            Assert.False(CustomLicenseModel.CheckNewLicense("не тот ключ", out string message));
            Assert.StartsWith("Ключ не соответствует", message);
            Assert.Null(RegistersService.GetRegisterValueByName("LicenseRequest", out _));

            // DecodeKey with the same password gives back what EncodeKey was given.
            string key = CustomLicenseModel.EncodeKey("запрос", "пароль");
            Assert.Equal("запрос", CustomLicenseModel.DecodeKey(key, "пароль"));

            // CheckLicense reads a LicenseCustom stored as Base64 JSON under LicenseRequest; a
            // foreign device id fails the check and the printer quantity then reads 0.
            var other = new LicenseCustom { DeviceId = "другой-компьютер", StartDate = DateTime.Now.AddDays(-1), ExpireDate = DateTime.Now.AddYears(1) };
            RegistersService.SetRegisterValueByName("LicenseRequest", JsonConvert.SerializeObject(other).EncodeBase64(), out _);
            Assert.False(CustomLicenseModel.CheckLicense(out message));
            Assert.StartsWith("Ошибка проверки deviceId", message);
            Assert.Equal(0, CustomLicenseModel.GetLicensingPrintersQuantity());

            // The same object with this device's id but an expiry of yesterday fails on expiry
            // instead.
            other.DeviceId = CustomLicenseModel.GetDeviceID();
            other.ExpireDate = DateTime.Now.AddDays(-1);
            RegistersService.SetRegisterValueByName("LicenseRequest", JsonConvert.SerializeObject(other).EncodeBase64(), out _);
            Assert.False(CustomLicenseModel.CheckLicense(out message));
            Assert.StartsWith("Истек срок действия лицензии", message);
        }

        [DatabaseFact]
        public void VendorMessages()
        {
            using (var server = new Server("licence", Server.FreePort()))
            {
                // The licence server address comes from the LicenseServer register, so pointing it
                // at the local Server redirects CheckMessages.
                RegistersService.SetRegisterValueByName("LicenseServer", "http://127.0.0.1:" + server.Port, out _);
                var message = MessagesService.CheckMessages(1, out var error);
                Assert.Equal(0, error.ErrorCode);
                Assert.Contains(CustomLicenseModel.GetDeviceID(), message.Message);
                Assert.Equal(1, message.MessageType);
            }
            // With nothing listening, CheckMessages still returns a message of type 1, but with
            // ErrorCode 2.
            RegistersService.SetRegisterValueByName("LicenseServer", "http://127.0.0.1:" + Server.FreePort(), out _);
            Assert.Equal(1, MessagesService.CheckMessages(1, out var refused).MessageType);
            Assert.Equal(2, refused.ErrorCode);
        }

        [DatabaseFact]
        public void DesignerLicenceRequest()
        {
            // The company details stored under CompanyInfo come back in the request's Customer.
            var company = new LicenseCustomer { CompanyName = "ООО Ромашка", CompanyINN = "7700000001", Email = "r@example.org" };
            RegistersService.SetRegisterValueByName("CompanyInfo", JsonConvert.SerializeObject(company).EncodeBase64(), out _);
            var viewModel = new NlLicenseViewModel(null, true, CustomLicenseModel.GetDeviceID()) { PurchaseCode = "покупка" };
            // The request is URL-encoded Base64 JSON; argument 2 gives a Designer request and 6 a
            // DesignerScripts one.
            string designer = viewModel.GetLicenseRequest(2, out var error);
            var request = JsonConvert.DeserializeObject<LicenseRequest>(HttpUtility.UrlDecode(designer).DecodeBase64());
            Assert.Equal(ProductIdentifier.Designer, request.Product);
            Assert.Equal(CustomLicenseModel.GetDeviceID(), request.DeviceId);
            Assert.Equal("покупка", request.PurchaseCode);
            Assert.Equal("ООО Ромашка", request.Customer.CompanyName);
            Assert.Equal("7700000001", request.Customer.CompanyINN);
            Assert.NotNull(viewModel.SetOnlineLicenseCommand);

            string scripts = viewModel.GetLicenseRequest(6, out error);
            Assert.Equal(ProductIdentifier.DesignerScripts, JsonConvert.DeserializeObject<LicenseRequest>(HttpUtility.UrlDecode(scripts).DecodeBase64()).Product);
        }
    }

    /// <summary>
    /// The parts of the printer licence check that need no database.
    /// </summary>
    public class PrinterLicenceTests
    {
        [Fact]
        public void PrintRulesAreParsed()
        {
            // CheckRules is private and static; its second and third parameters are out values,
            // read back from the args array after Invoke.
            var checkRules = typeof(LicenseService).GetMethod("CheckRules", BindingFlags.NonPublic | BindingFlags.Static);
            // Rules are Command=Value pairs separated by semicolons.
            var args = new object[] { "CheckSerial=1;CheckVID=2D84", null, null };
            Assert.True((bool)checkRules.Invoke(null, args));
            var rules = (List<NleRule>)args[1];
            Assert.Equal(new[] { "CheckSerial", "CheckVID" }, rules.ConvertAll(r => r.Command));
            Assert.Equal("2D84", rules[1].Value);

            args = new object[] { "CheckSerial", null, null };
            // A rule without "=" fails with ErrorCode 500 in the third argument.
            Assert.False((bool)checkRules.Invoke(null, args));
            Assert.Equal(500, ((NetworkError)args[2]).ErrorCode);
        }

        [Fact]
        public void PrinterLicenceFiles()
        {
            // While the Server answers on port 9100 the serial comes back; once it is disposed
            // nothing answers and the call returns "-1".
            using (new Server("printer", 9100, "TSC-0042"))
                Assert.Equal("TSC-0042", TscPrinter.GetEthernetSerialNumber("127.0.0.1"));
            Assert.Equal("-1", TscPrinter.GetEthernetSerialNumber("127.0.0.1"));

            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(X9ObjectIdentifiers.Prime256v1, new SecureRandom()));
            var otherKey = generator.GenerateKeyPair().Private;
            // The licence is properly signed, but with a new P-256 key that is not the one
            // LicenseVerifier checks against, so it is refused whether its serial matches or
            // differs.
            Assert.False(LicenseVerifier.CheckLicence(Encoding.UTF8.GetBytes(LicensingTests.LicenceXml("", DateTime.Now.AddYears(1), "TSC-0042", otherKey)), "TSC-0042"));
            Assert.False(LicenseVerifier.CheckLicence(Encoding.UTF8.GetBytes(LicensingTests.LicenceXml("", DateTime.Now.AddYears(1), "TSC-0001", otherKey)), "TSC-0042"));
        }
    }
}
