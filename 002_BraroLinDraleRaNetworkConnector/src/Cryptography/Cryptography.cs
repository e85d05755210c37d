/*
 * Finds GOST providers in the local machine registry and currently valid certificates in the
 * current user's store, and can write either list to a tab-separated UTF-8 file. It signs data by
 * running an external signing executable from the provider's image directory. A provider from
 * GetCryptoProviders supplies that directory, and a certificate from GetCertificates supplies the
 * thumbprint passed to the tool. SignString and SignFile build the same command line and run the
 * process hidden. Both read a base-64 result from a temporary output file, log the run with the
 * PIN masked, and throw when that output is empty.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BraroLin.DraleRa.NetworkConnector.Cryptography
{
    /// <summary>
    /// Сертификат
    /// </summary>
    public class Certificate
    {
        /// <summary>
        /// Subject string from X509Certificate2.Subject; GetCertificates uses it to drop repeated
        /// subjects.
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// Passed to the signing tool after quotes in it are backslash-escaped.
        /// </summary>
        public string Thumbprint { get; set; }
    }

    /// <summary>
    /// Криптопровайдер
    /// </summary>
    public class CryptoProvider
    {
        /// <summary>
        /// Registry subkey name under the default providers key; signing goes ahead only if it
        /// contains the provider string checked there.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value of the provider's Image Path registry entry. Only its directory is used, to locate
        /// the signing executable.
        /// </summary>
        public string ImagePath { get; set; }
    }
    /// <summary>
    /// ЭЦП
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// Shared by both signing methods for debug traces of each run.
        /// </summary>
        private static readonly ILog _log = Logging.GetLogger(typeof(Cryptography));

        /// <summary>
        /// Вернуть список криптопровайдеров
        /// </summary>
        /// <returns></returns>
        public static List<CryptoProvider> GetCryptoProviders()
        {
            List<CryptoProvider> result = new List<CryptoProvider>();

            // Список криптопровайдеров есть в реестре
            RegistryKey defaultProviders = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Cryptography\Defaults\Provider");
            // Subkeys are visited in registry order, so when two entries share an image path, the
            // first one seen is the one kept.
            foreach (string subKey in defaultProviders.GetSubKeyNames())
            {
                // Ключ записи криптопровайдера начинается на "Crypto-Pro GOST ..."
                // Название провайдера должно обязательно иметь "GOST" (имена ключей реестра не зависят от регистра)
                if (subKey.IndexOf(@"GOST", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;

                RegistryKey providerKey = defaultProviders.OpenSubKey(subKey);
                if (providerKey == null)
                    continue;

                // Путь к csptest.exe берем из значения "Image Path" ключа записи криптопровайдера
                string provImagePath = Convert.ToString(providerKey.GetValue("Image Path"));
                // The key is closed as soon as the value is read, before the remaining checks can
                // skip the entry.
                providerKey.Close();
                // A missing value comes back from GetValue as null, and Convert.ToString turns
                // that into an empty string, so such entries are skipped here.
                if (string.IsNullOrEmpty(provImagePath))
                    continue;

                // Исключаем неверные и двойные записи
                if (result.Any(x => x.ImagePath == provImagePath))
                    continue;

                // Название провайдера берем из последной части ключа
                result.Add(new CryptoProvider { Name = subKey, ImagePath = provImagePath });
            }
            defaultProviders.Close();

            return result;
        }

        /// <summary>
        /// Записать список криптопровайдеров в файл
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        public static void GetCryptoProvidersToFile(string filePath)
        {
            List<CryptoProvider> providerList = GetCryptoProviders();
            // Writes one line per provider: name, a tab, then image path. An empty list still
            // overwrites the file, leaving it with no lines.
            File.WriteAllLines(filePath, providerList.Select(x => string.Format("{0}\t{1}", x.Name, x.ImagePath)), Encoding.UTF8);
        }

        /// <summary>
        /// Вернуть список сертификатов
        /// </summary>
        /// <returns></returns>
        public static List<Certificate> GetCertificates()
        {
            List<Certificate> certList = new List<Certificate>();

            // The constructor taking only a StoreLocation opens the personal (My) store of the
            // current user.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            foreach (X509Certificate2 cert in store.Certificates)
            {
                string subject = cert.Subject;
                string thumbPrint = cert.Thumbprint;

                // Исключаем сертификаты с одним названием или thumbprint
                if (certList.Any(x => x.FullName == subject))
                    continue;
                if (certList.Any(x => x.Thumbprint == thumbPrint))
                    continue;
                // Не действуют - прропускаем
                if (cert.NotAfter <= DateTime.Now || cert.NotBefore >= DateTime.Now)
                    continue;

                certList.Add(new Certificate { FullName = subject, Thumbprint = thumbPrint });
            }

            store.Close();

            return certList;
        }

        /// <summary>
        /// Записать список сертификатов в файл
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        public static void GetCertificatesToFile(string filePath)
        {
            List<Certificate> certList = GetCertificates();
            // Same tab-separated UTF-8 layout as the provider file, with subject then thumbprint.
            File.WriteAllLines(filePath, certList.Select(x => string.Format("{0}\t{1}", x.FullName, x.Thumbprint)), Encoding.UTF8);
        }

        /// <summary>
        /// Подписать данные УКЭП
        /// </summary>
        /// <param name="cryptoProvider">Криптопровайдер</param>
        /// <param name="certificate">Сертификат</param>
        /// <param name="certificatePin">ПИН сертификата</param>
        /// <param name="input">Данные для подписи в формате base-64</param>
        /// <param name="detached">Отсоединить подписанные данные?</param>
        public static string SignString(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string input, bool detached = false)
        {
            // Missing inputs give null rather than an exception, so callers must handle both null
            // and the exception thrown further down for empty output.
            if (cryptoProvider == null || certificate == null)
            {
                _log.Debug("Криптопровайдер или сертификат не передан в метод.");
                return null;
            }
            // Signing is supported only through a provider whose registry name contains
            // "Crypto-Pro" in any case (registry names are case-insensitive), because the
            // arguments are csptest-specific.
            if (cryptoProvider.Name.IndexOf("Crypto-Pro", StringComparison.OrdinalIgnoreCase) < 0)
            {
                _log.Debug("Криптопровайдер не Крипто ПРО! Возвращаем null.");
                return null;
            }
            // Both temp files are created empty by GetTempFileName and deleted once the signature is read.
            string tempFileIn = System.IO.Path.GetTempFileName();
            string tempFileOut = System.IO.Path.GetTempFileName();
            // File.WriteAllText writes UTF-8 without a byte order mark, so the tool reads the
            // input string's UTF-8 bytes from this file.
            File.WriteAllText(tempFileIn, input);

            // Quotes in the PIN are escaped so it stays one quoted argument; a null PIN gives an
            // empty quoted password. This exact text is reused below for log masking, so the two
            // must stay identical.
            string passwordArgument = string.Format("-password \"{0}\" ", certificatePin?.Replace("\"", "\\\""));

            Process cryptoProcess = new Process();
            cryptoProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cryptoProcess.StartInfo.CreateNoWindow = true;
            // Redirecting stdout and stderr requires UseShellExecute false; the window settings
            // keep the tool invisible.
            cryptoProcess.StartInfo.UseShellExecute = false;
            cryptoProcess.StartInfo.RedirectStandardError = true;
            cryptoProcess.StartInfo.RedirectStandardOutput = true;
            // Вызываем csptest.exe, лежащий рядом с provImagePath
            cryptoProcess.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(cryptoProvider.ImagePath), "csptest.exe");
            // Trace: with detached true and PIN 1234 the arguments read -sfsign -sign -detached
            // -in "<in>" -out "<out>" -my "<thumbprint>" -password "1234" -base64 -add. The
            // trailing spaces in the optional parts keep the tokens apart.
            cryptoProcess.StartInfo.Arguments = string.Format("-sfsign -sign {0}-in \"{1}\" -out \"{2}\"" +
                " -my \"{3}\" {4}-base64 -add",
                detached ? "-detached " : string.Empty,
                tempFileIn,
                tempFileOut,
                certificate.Thumbprint.Replace("\"", "\\\""),
                passwordArgument
                );
            cryptoProcess.EnableRaisingEvents = true;

            // Masking replaces the exact password argument text, so the log shows three asterisks
            // in place of the PIN.
            _log.Debug("Вызов криптопровайдера (" + cryptoProcess.StartInfo.FileName + ") с параметрами " + cryptoProcess.StartInfo.Arguments.Replace(passwordArgument, "-password \"***\" "));
            
            cryptoProcess.Start();
            // stdout and stderr are read while the process runs, so a full pipe cannot stall it.
            var outTask = cryptoProcess.StandardOutput.ReadToEndAsync();
            var errTask = cryptoProcess.StandardError.ReadToEndAsync();
            // WaitForExit has no timeout here and blocks until the tool ends.
            cryptoProcess.WaitForExit();

            // Line breaks are stripped so the base-64 result comes back as one line. If the tool
            // never writes the output file, it stays empty from GetTempFileName, and the check
            // below throws.
            string output = File.ReadAllText(tempFileOut)?.Replace("\r\n", "");
            File.Delete(tempFileIn);
            File.Delete(tempFileOut);

            // The using blocks dispose both redirected readers once their text has been taken from
            // the read tasks for the log.
            using (StreamReader outputReader = cryptoProcess.StandardOutput)
            using (StreamReader errReader = cryptoProcess.StandardError)
            {
                string outStr = outTask.Result;
                string errStr = errTask.Result;
                _log.Debug(string.Format("Результат вызова криптопровайдера:\r\n" +
                    "Код возврата: {0}.\r\n" +
                    "Возвращаемые данные: {1}.\r\n" +
                    "output:\r\n" +
                    "{2}\r\n" +
                    "error:\r\n" +
                    "{3}", cryptoProcess.ExitCode, output, outStr, errStr));
            }

            // Empty output becomes an exception carrying the exit code. Non-empty output is
            // returned even when the exit code is non-zero.
            if (string.IsNullOrEmpty(output))
                throw new Exception(string.Format("Ошибка при формировании данных криптопровайдером. Код возврата: {0}", cryptoProcess.ExitCode));

            return output;
        }

        /// <summary>
        /// Подписать данные УКЭП
        /// </summary>
        /// <param name="cryptoProvider">Криптопровайдер</param>
        /// <param name="certificate">Сертификат</param>
        /// <param name="certificatePin">ПИН сертификата</param>
        /// <param name="filePath">Путь к файлу с данными для подписи</param>
        /// <param name="detached">Отсоединить подписанные данные?</param>
        public static string SignFile(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string filePath, bool detached = false)
        {
            if (cryptoProvider == null || certificate == null)
            {
                _log.Debug("Криптопровайдер или сертификат не передан в метод.");
                return null;
            }
            if (cryptoProvider.Name.IndexOf("Crypto-Pro", StringComparison.OrdinalIgnoreCase) < 0)
            {
                _log.Debug("Криптопровайдер не Крипто ПРО! Возвращаем null.");
                return null;
            }
            // Unlike SignString, the caller's file goes straight to the tool as input and is left
            // in place; only the output temp file is created and removed here.
            string tempFileOut = System.IO.Path.GetTempFileName();
            string passwordArgument = string.Format("-password \"{0}\" ", certificatePin?.Replace("\"", "\\\""));
            Process cryptoProcess = new Process();
            cryptoProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cryptoProcess.StartInfo.CreateNoWindow = true;
            cryptoProcess.StartInfo.UseShellExecute = false;
            cryptoProcess.StartInfo.RedirectStandardError = true;
            cryptoProcess.StartInfo.RedirectStandardOutput = true;
            // Вызываем csptest.exe, лежащий рядом с provImagePath
            cryptoProcess.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(cryptoProvider.ImagePath), "csptest.exe");
            // Same argument layout and escaping as SignString, with filePath in the -in slot.
            cryptoProcess.StartInfo.Arguments = string.Format("-sfsign -sign {0}-in \"{1}\" -out \"{2}\"" +
                " -my \"{3}\" {4}-base64 -add",
                detached ? "-detached " : string.Empty,
                filePath,
                tempFileOut,
                certificate.Thumbprint.Replace("\"", "\\\""),
                passwordArgument
                );
            cryptoProcess.EnableRaisingEvents = true;

            _log.Debug("Вызов криптопровайдера (" + cryptoProcess.StartInfo.FileName + ") с параметрами " + cryptoProcess.StartInfo.Arguments.Replace(passwordArgument, "-password \"***\" "));

            cryptoProcess.Start();
            var outTask = cryptoProcess.StandardOutput.ReadToEndAsync();
            var errTask = cryptoProcess.StandardError.ReadToEndAsync();
            cryptoProcess.WaitForExit();

            // Same read, strip and delete sequence as SignString, with the same empty-output
            // exception below.
            string output = File.ReadAllText(tempFileOut)?.Replace("\r\n", "");
            File.Delete(tempFileOut);

            using (StreamReader outputReader = cryptoProcess.StandardOutput)
            using (StreamReader errReader = cryptoProcess.StandardError)
            {
                string outStr = outTask.Result;
                string errStr = errTask.Result;
                _log.Debug(string.Format("Результат вызова криптопровайдера:\r\n" +
                    "Код возврата: {0}.\r\n" +
                    "Возвращаемые данные: {1}.\r\n" +
                    "output:\r\n" +
                    "{2}\r\n" +
                    "error:\r\n" +
                    "{3}", cryptoProcess.ExitCode, output, outStr, errStr));
            }

            if (string.IsNullOrEmpty(output))
                throw new Exception(string.Format("Ошибка при формировании данных криптопровайдером. Код возврата: {0}", cryptoProcess.ExitCode));

            return output;
        }
    }
}
