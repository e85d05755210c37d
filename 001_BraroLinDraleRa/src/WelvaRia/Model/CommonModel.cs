/*
 * Holds application-wide UI state: the license loaded at construction, a printer count, a
 * fingerprint string and a set of timestamps. It also has two helpers that open the documentation
 * and samples folders in the shell. Folder locations come from the nested LocalPaths singleton,
 * which computes its paths once from the executing assembly's directory and the roaming and common
 * application-data folders. The folder helpers log and show any exception instead of rethrowing
 * it, so callers need no error handling.
 */
using log4net;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.WelvaRia.Util;
using BraroLin.DraleRa.NetworkConnector;
using Standard.Licensing;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BraroLin.DraleRa.WelvaRia.Model
{
    public class CommonModel
    {
        private readonly ILog _log;
        public License CurrentLicense { get; set; }
        public int PrintersQuantity { get; set; }

        public string FingerPrint { get; set; }
        /// <summary>
        /// Created with the model, so its three counters start at zero for each CommonModel
        /// instance.
        /// </summary>
        public OperationTimeouts _timeouts = new OperationTimeouts();

        public CommonModel()
        {
            _log = LogManager.GetLogger(GetType());
            // Any exception from LoadLicense is swallowed, so construction always succeeds and
            // CurrentLicense keeps its earlier value, null, when loading throws; the network error
            // out value is not kept.
            try
            {
                NetworkError error;
                CurrentLicense = LicenseService.LoadLicense(out error);
            }
            catch (Exception e)
            {}
        }

        internal void OpenDocumentation()
        {
            try
            {
                // Process.Start on a folder path opens it in the shell; any exception it throws
                // goes to the catch below, which logs it and shows its message.
                Process.Start(LocalPaths.Instance.DocumentationDirectory);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при открытии каталога с документацией", ex);
                Util.Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        internal void OpenSamples()
        {
            try
            {
                Process.Start(LocalPaths.Instance.SamplesDirectory);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при открытии каталога с примерами", ex);
                Util.Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        private void OnSettingsChanged()
        {

        }

        /// <summary>
        /// Plain public long fields, each starting at zero.
        /// </summary>
        public class OperationTimeouts
        {
            public long lastPingTime = 0;
            public long lastBufferTime = 0;
            public long lastRecipietTime = 0;
        }

        /// <summary>
        /// Lazily created singleton: the first read of Instance runs the private constructor and
        /// later reads return the same object, so the paths reflect the environment at first use.
        /// </summary>
        public class LocalPaths
        {
            private static LocalPaths _instance;
            private string _dxBaseTemplatesDirectory;

            public static LocalPaths Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new LocalPaths();
                    }

                    return _instance;
                }
            }
            public string ExeDirectory { get; private set; }
            public string DxTemplatesDirectory//Каталог с шаблонами по умолчанию  
            {
                get
                {
                    return _dxBaseTemplatesDirectory;
                }
            }

            public string PrintedMarkingCodesDirectory { get; private set; }
            public string ExportMarkingCodesDirectory { get; private set; }
            public string ReceivedMarkingCodesDirectory { get; private set; }
            public string DocumentationDirectory { get; private set; }
            public string SamplesDirectory { get; private set; }

            public string CurrentUserLicenses { get; private set; }

            public string AllUsersLicenses { get; private set; }

            public string LogFile { get; private set; }
            public string SettingsFile { get; private set; }

            private LocalPaths()
            {
                // Full path of the first module of the executing assembly; its directory becomes
                // ExeDirectory, the base of the documentation and samples folders.
                string assembly = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                ExeDirectory = Path.GetDirectoryName(assembly);
                DocumentationDirectory = Path.Combine(ExeDirectory, "Documents");
                // The relative part is combined, not normalized, e.g. C:\App\bin gives
                // C:\App\bin\..\Samples, a sibling of the executable's folder.
                SamplesDirectory = Path.Combine(ExeDirectory, @"..\Samples");
                LogFile = Path.Combine(roaming, @"Dorromex\LorvotiaLabel\Logs\LorvotiaLabelAppLog.txt");
                CurrentUserLicenses = Path.Combine(roaming, @"Dorromex\LorvotiaLabel\Licenses");
                // License files live in two places, the per-user roaming folder above and this
                // machine-wide folder; LicensingService scans both.
                AllUsersLicenses = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dorromex\LorvotiaLabel\Licenses");
                ExportMarkingCodesDirectory = Path.Combine(roaming, @"Dorromex\LorvotiaLabel\Export");
            }
        }
    }
}
