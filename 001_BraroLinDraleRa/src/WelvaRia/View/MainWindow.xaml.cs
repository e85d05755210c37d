/*
 * Hosts the report designer as the main window. The constructor restores stored API credentials
 * and the last active document from the register service, and the administration panel is filled
 * once the window has loaded. Each time the active document changes, OnReportChanged wires ribbon
 * page switching and the report's print events. The page-switch and resize handlers swap the
 * layout between the designer and the admin grid. License checks gate printing: an unlicensed
 * print is reprinted as a copy with a demo watermark, while a licensed print of a watermarked
 * report is reprinted as a copy without it. The admin panel queries each registered service with
 * the shared credentials and moves templates between local storage and a selected service.
 */
using DevExpress.Mvvm.UI;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Reports.UserDesigner;
using Newtonsoft.Json;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Model;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Licensing;
using BraroLin.DraleRa.NetworkConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Linq;
using DevExpress.XtraPrinting.Drawing;
using System.Drawing;
using System.Drawing.Printing;
using DevExpress.Printing;
using System.Drawing.Imaging;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Printing;
using System.Management;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Container;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Dto;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.LorvotiaLabelPrinting.View;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using BraroLin.DraleRa.NetworkConnector.NLEModel.Dto;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.Util;
using System.Collections.ObjectModel;
using Path = System.IO.Path;
using log4net;

namespace BraroLin.DraleRa.WelvaRia.View
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built once from the stored credentials; ServiceProcessor reuses its User and Password
        /// for every service host, and it is handed to the registration and license dialogs.
        /// </summary>
        private ApiProcessor _apiProcessor;
        /// <summary>
        /// Used when a template is serialized for upload, so property names go out in camelCase.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Set only when the register holds a stored UserModel; otherwise it stays null while the
        /// constructor still uses the empty defaults.
        /// </summary>
        private UserModel ApiUserModel { get; set; }
        /// <summary>
        /// One instance for the window's lifetime, handed to every mapping dialog opened.
        /// </summary>
        private readonly PrintingModel _printingModel = new PrintingModel();
        /// <summary>
        /// The import and export dialogs receive this same object.
        /// </summary>
        private readonly CommonModel _commonModel = new CommonModel();

        public MainWindow()
        {
            // Must run first: the named controls used below (reportDesigner, the grids) are
            // created here.
            InitializeComponent();

            //Init User Designer

            this.reportDesigner.View = new ReportDesignerClassicView();
            // The classic view assigned just above is the one whose ActiveDocumentChanged drives
            // OnReportChanged; top alignment keeps it at the top of its row when the resize
            // handlers give it less height than the row, e.g. 140 in a 150-pixel row.
            this.reportDesigner.View.VerticalAlignment = VerticalAlignment.Top;
            //Subscribe
            this.reportDesigner.View.ActiveDocumentChanged += OnReportChanged;

            // Replaces the command set so that page setup adds the label-height hint.
            this.reportDesigner.Commands = new CustomDesignerCommands();
            // The SQL data source wizard uses the Prompt behavior for saving database credentials
            // with a data source.
            this.reportDesigner.DataSourceWizardSettings.SqlWizardSettings.DatabaseCredentialsSavingBehavior = DevExpress.DataAccess.Wizard.SensitiveInfoSavingBehavior.Prompt;

            _serializerSettings = new JsonSerializerSettings();
            // With this resolver a property such as Name is written as name.
            _serializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            
            // Defaults used when the register holds no stored credentials.
            var apiUserModel = new UserModel
            {
                User = "",
                Password = "",
            };
            string registerExternal;
            // Reads the stored JSON; the second output is not used here.
            var strJson = RegistersService.GetRegisterValueByName("UserModel", out registerExternal);
            
            if (!string.IsNullOrEmpty(strJson))
            {
                apiUserModel = JsonConvert.DeserializeObject<UserModel>(strJson);
                ApiUserModel = apiUserModel;
            }

            // Built whether or not credentials were stored; with none it carries an empty user and
            // password.
            _apiProcessor = new ApiProcessor(apiUserModel.User, apiUserModel.Password, "https://localhost", "5001", "");
  
            var strPath = "";
            try
            {
                // The last active document is reopened only when its path is non-empty and the
                // file still exists; otherwise a blank document is created.
                strPath = RegistersService.GetRegisterValueByName("ActiveDocument", out registerExternal);
                if (!string.IsNullOrEmpty(strPath) && File.Exists(strPath))
                {
                    this.reportDesigner.OpenDocument(strPath);
                }
                else
                {
                    this.reportDesigner.NewDocument();
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the register or opening the file shows a message and
                // falls back to a blank document, so the designer always has a document after the
                // constructor.
                System.Windows.MessageBox.Show($"Ошибка открытия шаблона" +
                            $"", "Наш Лейбл : Дизайнер, ООО 'Этикетка-Плюс'  2023");
                this.reportDesigner.NewDocument();
            }
            // Hidden until a document becomes active; OnReportChanged turns the preview tab back
            // on.
            this.reportDesigner.ShowPreviewTab = false;  

            // The service hosts are queried once the window has loaded, and again after the
            // registration dialog closes.
            Loaded += (sender, e) => LoadAdminPanel();
        }
        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of type T whose Name
        /// equals name; returns null when nothing matches, including when parent has no children.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var typedChild = child as T;
                if (typedChild != null)
                {
                    var frameworkChild = child as FrameworkElement;
                    // A T that is not a FrameworkElement gives a null name here, so it matches
                    // only when name itself is null.
                    if (frameworkChild?.Name == name)
                        return typedChild;
                }
                // Recursing before moving to the next sibling makes the order pre-order
                // depth-first: a match deep under the first child wins over a match in the second
                // child.
                var foundChild = FindVisualChild<T>(child, name);
                if (foundChild != null)
                    return foundChild;
            
            }
            return null;
        }
        private void OnReportChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // First throws if the designer's visual tree holds no RibbonControl; only the first
            // ribbon found is wired.
            var ribbon = LayoutTreeHelper.GetVisualChildren(this.reportDesigner).OfType<RibbonControl>().First();
            // The ribbon and the designer stay the same across documents, so their handlers are
            // attached once.
            ribbon.SelectedPageChanged -= OnSelectedPageChanged;
            ribbon.SelectedPageChanged += OnSelectedPageChanged;
            // These subscriptions go to the report of the document that just became active, so
            // each opened document's report gets its own handlers.
            this.reportDesigner.ActiveDocument.Report.ParametersRequestSubmit += Report_ParametersRequestSubmit;
            this.reportDesigner.ActiveDocument.Report.AfterPrint += Report_AfterPrint;
            reportDesigner.ActiveDocument.Report.PrintProgress += PrinterProgress;
            this.reportDesigner.ActiveDocument.Report.BeforePrint += BeforePrint;
            this.reportDesigner.ActiveDocumentChanged -= OnUpdate;
            this.reportDesigner.ActiveDocumentChanged += OnUpdate;
            // Reverses the constructor's hiding once a document is active.
            this.reportDesigner.ShowPreviewTab = true;
            // Print start on this report's printing system goes to OnStartPrint.
            this.reportDesigner.ActiveDocument.Report.PrintingSystem.StartPrint += OnStartPrint;
            // Without a valid license the demo watermark is stamped on the report already at
            // design time; the network error output is not used.
            if (!LicenseService.CheckLicense(out var networkError))
            {
                SetTextWatermark(this.reportDesigner.ActiveDocument.Report);
            }
        }

        /// <summary>
        /// On parameter submit the print license is checked for one fixed printer name; a failed
        /// check stamps the demo watermark on the active report. Any exception is swallowed, so
        /// submitting parameters goes on regardless.
        /// </summary>
        private void Report_ParametersRequestSubmit(object sender, DevExpress.XtraReports.Parameters.ParametersRequestEventArgs e)
        {
            try
            {
                if (!LicenseService.CheckPrintLicense("TSC TE200", out var networkError))
                {
                    SetTextWatermark(this.reportDesigner.ActiveDocument.Report);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same two layouts as OnSelectedPageChanged, recomputed for the new height. Example with
        /// ActualHeight 800: administration page selected gives designer 140, row 0 150, row 1 600;
        /// otherwise designer 790, row 0 800, row 1 1.
        /// </summary>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var ribbon = LayoutTreeHelper.GetVisualChildren(this.reportDesigner).OfType<RibbonControl>().First();
                // Only the first ribbon category is examined; if it does not exist the index
                // throws and the catch layout applies.
                if (ribbon.ActualCategories[0].ActualPages.Where(p => p.IsSelected).Count() > 0)
                {
                    // Compared against the administration page caption as displayed text, so
                    // renaming that page in the UI changes which branch runs.
                    if (ribbon.ActualCategories[0].ActualPages.Where(p => p.IsSelected).FirstOrDefault().Caption.ToString()
                        == "Администрирование")
                    {

                        this.reportDesigner.View.Height = 140;
                        // The grid may have been hidden by a failed earlier layout; it sizes to its row again.
                        this.adminGrid.Height = double.NaN;
                        this.mainGrid.RowDefinitions[0].Height = new GridLength(150, GridUnitType.Pixel);
                        // Below 200 pixels of window height this length is negative and GridLength
                        // throws, which lands in the catch layout.
                        this.mainGrid.RowDefinitions[1].Height = new GridLength(ActualHeight - 200, GridUnitType.Pixel);
                    }
                    else
                    {
                        // Below 10 pixels of window height this is negative, Height rejects it,
                        // and the catch layout applies.
                        this.reportDesigner.View.Height = ActualHeight - 10;
                        this.mainGrid.RowDefinitions[0].Height = new GridLength(ActualHeight, GridUnitType.Pixel);
                        // A 1-pixel row effectively hides the administration panel while the
                        // designer takes the rest.
                        this.mainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Pixel);
                    }
                }
                else
                {
                    this.reportDesigner.View.Height = ActualHeight - 10;
                    this.mainGrid.RowDefinitions[0].Height = new GridLength(ActualHeight, GridUnitType.Pixel);
                    this.mainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Pixel);
                }
            }
            catch (Exception ex)
            {
                // Fallback layout: the designer gets the full height and the admin grid is
                // collapsed to zero height, which is why the administration branch resets it to
                // NaN.
                this.reportDesigner.View.Height = ActualHeight;
                this.adminGrid.Height = 0;
                this.mainGrid.RowDefinitions[0].Height = new GridLength(ActualHeight, GridUnitType.Pixel);
                this.mainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Pixel);
            }

        }

        /// <summary>
        /// Runs on every ribbon page switch, checking the license before recomputing the layout the
        /// same way as WindowSizeChanged.
        /// </summary>
        private void OnSelectedPageChanged(object sender, DevExpress.Xpf.Ribbon.RibbonPropertyChangedEventArgs e)
        {
            try
            {
                NetworkError networkError;
                LicenseService.CheckLicense(out networkError);
                // Any failure below, including a missing ribbon or category, falls through to the
                // catch layout.
                var ribbon = LayoutTreeHelper.GetVisualChildren(this.reportDesigner).OfType<RibbonControl>().First();
                if (ribbon.ActualCategories[0].ActualPages.Where(p => p.IsSelected).Count() > 0)
                {
                    if (ribbon.ActualCategories[0].ActualPages.Where(p => p.IsSelected).FirstOrDefault().Caption.ToString()
                        == "Администрирование")
                    {

                        this.reportDesigner.View.Height = 140;
                        // The grid may have been hidden by a failed earlier layout; it sizes to its row again.
                        this.adminGrid.Height = double.NaN;
                        this.mainGrid.RowDefinitions[0].Height = new GridLength(150, GridUnitType.Pixel);
                        this.mainGrid.RowDefinitions[1].Height = new GridLength(ActualHeight - 200, GridUnitType.Pixel);
                    }
                    else
                    {
                        this.reportDesigner.View.Height = ActualHeight - 10;
                        this.mainGrid.RowDefinitions[0].Height = new GridLength(ActualHeight, GridUnitType.Pixel);
                        this.mainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Pixel);
                    }

                }
                else
                {
                    this.reportDesigner.View.Height = ActualHeight - 10;
                    this.mainGrid.RowDefinitions[0].Height = new GridLength(ActualHeight, GridUnitType.Pixel);
                    this.mainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Pixel);
                }
            }
            catch (Exception ex)
            {
                this.reportDesigner.View.Height = ActualHeight;
                this.adminGrid.Height = 0;
                this.mainGrid.RowDefinitions[0].Height = new GridLength(ActualHeight, GridUnitType.Pixel);
                this.mainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Pixel);
            }
        }


        private void OnUpdate(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A failure during the license check shows the message and disposes the print document
        /// being started.
        /// </summary>
        private void OnStartPrint(object sender, PrintDocumentEventArgs e)
        {
            try
            {
                var printerName = e.PrintDocument.PrinterSettings.PrinterName;
                NetworkError networkError;

                LicenseService.CheckLicense(out networkError);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Ошибка обработки лицензии " +
                    $"{ex.Message}", "Наш Лейбл : Дизайнер, ООО 'Этикетка-Плюс'  2023");
                e.PrintDocument.Dispose();
            }
        }
        /// <summary>
        /// Opens the named queue on the local print server and cancels its jobs, but only when the
        /// queue's FullName equals the name passed in. A name the local server cannot resolve makes
        /// PrintQueue throw, which reaches the caller's catch.
        /// </summary>
        private void CleanPrinterQueue(string printerName)
        {
            using (var printServer = new PrintServer())
            {
                using (var printQueue = new PrintQueue(printServer, printerName, PrintSystemDesiredAccess.UsePrinter))
                {
                    var queue = printQueue.GetPrintJobInfoCollection();
                    foreach (var q in queue)
                    {
                        if (printQueue.FullName == printerName)
                            q.Cancel();
                    }
                }
            }
        }
        /// <summary>
        /// Runs from the report's print progress, so the license is checked against the printer
        /// actually chosen for this print.
        /// </summary>
        private void PrinterProgress(object sender, PrintProgressEventArgs e)
        {
            try
            {
                var printerName = e.PageSettings.PrinterSettings.PrinterName;
                NetworkError networkError;


                // Unlicensed printer: the printer's jobs are cancelled and a watermarked copy is
                // printed to the same printer in their place.
                if (!LicenseService.CheckPrintLicense(printerName, out networkError))
                {
                    CleanPrinterQueue(printerName);
                    // Saving and reloading the layout yields an independent XtraReport, so the
                    // watermark settings changed below leave the document being edited as it is.
                    this.reportDesigner.ActiveDocument.Report.SaveLayoutToXml(@"c:\programdata\dorromex\tempPrint.repx");
                    var report = new XtraReport();
                    report.LoadLayoutFromXml(@"c:\programdata\dorromex\tempPrint.repx");
                    SetTextWatermark(report);
                    report.DrawWatermark = true;
                    File.Delete(@"c:\programdata\dorromex\tempPrint.repx");
                    // The copy has none of the handlers attached in OnReportChanged, so printing
                    // it does not re-enter this method.
                    report.Print(e.PageSettings.PrinterSettings.PrinterName);
                }
                else if (((PageWatermark)this.reportDesigner.ActiveDocument.Report.Watermark).Text == "ДЕМО-ВЕРСИЯ" &&
                        this.reportDesigner.ActiveDocument.Report.DrawWatermark)
                {
                    CleanPrinterQueue(printerName);
                    this.reportDesigner.ActiveDocument.Report.SaveLayoutToXml(@"c:\programdata\dorromex\tempPrint.repx");
                    var report = new XtraReport();
                    report.LoadLayoutFromXml(@"c:\programdata\dorromex\tempPrint.repx");
                    // Only the copy stops drawing the mark; the designer's report keeps it.
                    report.DrawWatermark = false;
                    File.Delete(@"c:\programdata\dorromex\tempPrint.repx");
                    report.Print(e.PageSettings.PrinterSettings.PrinterName);
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as the queue lookup or the temporary file, ends in this
                // message.
                System.Windows.MessageBox.Show($"Ошибка обработки лицензии " +
                    $"{ex.Message}", "Наш Лейбл : Дизайнер, ООО 'Этикетка-Плюс'  2023");
            }

        }
        private void BeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
        }
        private void Report_AfterPrint(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attached only from AboutButton_ItemClick; it then shows a notice before each print of
        /// that report.
        /// </summary>
        private void Report_BeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            System.Windows.MessageBox.Show("Наш Лейбл : Дизайнер, ООО 'Этикетка-Плюс'  2023",
            "Перед печатью");
        }
        /// <summary>
        /// Tracks printers used in the last 24 hours in the register and admits printerName only
        /// while that count is below licenseCount. Example with licenseCount 2, stored A (2 h ago)
        /// and B (30 h ago), printing C: B is stale and dropped, 2 − 1 = 1 &gt; 0, so C is added
        /// and [A, C] saved. With licenseCount 1 and A recent, printing C gives 1 − 1 = 0, so it
        /// returns false and the register is unchanged.
        /// </summary>
        private bool CheckActivePrinters(string printerName, int licenseCount, out string errorMessage)
        {
            errorMessage = "ОK";
            try
            {
                string registerExternal;
                var strJson = RegistersService.GetRegisterValueByName("ActivePrinters", out registerExternal);

                var activePrinters = new List<ActivePrinter>();
                if (!string.IsNullOrEmpty(strJson))
                {
                    var serializerSettings = new JsonSerializerSettings();
                    serializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
                    activePrinters = JsonConvert.DeserializeObject<List<ActivePrinter>>(strJson);
                }
                var activePrintersRes = new List<ActivePrinter>();
                foreach (var printer in activePrinters)
                {
                    // The printer's own earlier entry is left out of the count and re-added with
                    // the current time, so each name appears once and reprinting on an admitted
                    // printer refreshes it.
                    if (printer.PrinterName != printerName)
                    {
                        // Local time is used; an entry exactly 24 hours old or older is dropped.
                        if ((DateTime.Now - printer.LastPrintDateTime).TotalHours < 24)
                        {
                            activePrintersRes.Add(printer);
                        }

                    }
                }
                if ((licenseCount - activePrintersRes.Count()) > 0)
                {
                    activePrintersRes.Add(new ActivePrinter
                    {
                        PrinterName = printerName,
                        LastPrintDateTime = DateTime.Now
                    });
                }
                else
                {
                    errorMessage = " Исчерпано число принтеров для печати";
                    return false;
                }
                // Only on success is the pruned list written back, so stale entries disappear from
                // the register only when a printer is admitted.
                var serializedActivePrintersStr = JsonConvert.SerializeObject(activePrintersRes);
                string registerExternal1;
                RegistersService.SetRegisterValueByName("ActivePrinters", serializedActivePrintersStr.ToString(), out registerExternal1);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including unreadable JSON, denies the printer with a generic
                // message.
                errorMessage = "Ошибка проверки лицензии";
                return false;
            }


        }

        private void AboutButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Detaching before attaching keeps a single subscription however often the button is
            // clicked.
            this.reportDesigner.ActiveDocument.Report.BeforePrint -= Report_BeforePrint;
            this.reportDesigner.ActiveDocument.Report.BeforePrint += Report_BeforePrint;
            System.Windows.MessageBox.Show("Наш Лейбл : Дизайнер, ООО 'Этикетка-Плюс'  2023",
            "О программе");
            ShowOwnedDialog(new AboutWindow());
        }

        /// <summary>
        /// The owned window stays above this one, and ShowDialog blocks until it closes, which
        /// callers rely on to refresh afterwards.
        /// </summary>
        private void ShowOwnedDialog(Window window)
        {
            window.Owner = this;
            window.ShowDialog();
        }

        private void RegisterServiceButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowOwnedDialog(new RegisterServiceWindow(_apiProcessor));
            // Runs after the registration dialog has closed, so newly registered services show up.
            LoadAdminPanel();
        }

        private void LicenseButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Opens the license dialog for this machine: the main client and this machine's device
            // ID, unlike the per-service button.
            ShowOwnedDialog(new NLLicenseWindow(new NlLicenseViewModel(_apiProcessor, true, CustomLicenseModel.GetDeviceID())));
        }

        private void ServiceLicenseButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!(serviceGrid.SelectedItem is ServiceInfoDto service))
            {
                Utils.ShowErrorMessage("Выберите службу в списке служб", "Лицензия службы");
                return;
            }
            // Uses the service's own client and the device ID its host reported; DeviceId stays
            // unset if the host info could not be loaded.
            ShowOwnedDialog(new NLLicenseWindow(new NlLicenseViewModel(ServiceProcessor(service), false, service.DeviceId)));
        }

        private void SettingsButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowOwnedDialog(new SettingsWindow());
        }

        private void OpenTemplateButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Server info comes from the register; its error output is discarded.
            ShowOwnedDialog(new OpenTemplateWindow(this, this.reportDesigner, RegistersService.GetServerInfo(out _)));
        }

        private void SaveTemplateButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowOwnedDialog(new SaveTemplateWindow(this, this.reportDesigner));
        }

        private void SaveMappingButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowOwnedDialog(new SaveMappingWindow(_printingModel));
        }

        private void ImportButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowOwnedDialog(new ImportWindow(_commonModel));
        }

        private void ExportButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowOwnedDialog(new ExportWindow(_commonModel));
        }

        /// <summary>
        /// A print service's client with the stored service credentials.
        /// </summary>
        private ApiProcessor ServiceProcessor(ServiceInfoDto service)
        {
            // Address and port come from the service, credentials from the main client.
            return new ApiProcessor(_apiProcessor.User, _apiProcessor.Password, service.Address, service.Port);
        }

        /// <summary>
        /// Fills the administration panel: every registered service as its host reports it, and
        /// the local templates.
        /// </summary>
        private void LoadAdminPanel()
        {
            // Each registered service becomes a fresh DTO with only address and port, then is
            // filled by querying its host in turn, so one slow host delays the whole panel.
            var services = new List<ServiceInfoDto>();
            foreach (var service in ApiServicesService.GetServices(out _))
            {
                var info = new ServiceInfoDto { Address = service.Address, Port = service.Port };
                LoadServiceInfo(info);
                services.Add(info);
            }
            serviceGrid.ItemsSource = services;
            // The local templates are listed independently of whether any service answered.
            localTemplateGrid.ItemsSource = TemplateService.GetTemplates(out _);
        }

        /// <summary>
        /// A service that does not answer keeps its error as its status.
        /// </summary>
        private void LoadServiceInfo(ServiceInfoDto info)
        {
            // Login first: the status takes the login's error text, or a fixed connection message
            // when nothing came back. Details are fetched only on ErrorCode 0, so on success the
            // status keeps whatever text that login returned.
            var processor = ServiceProcessor(info);
            var login = processor.Login();
            info.Status = login?.Error.Error ?? "Ошибка подключения к службе";
            if (login == null || login.Error.ErrorCode != 0)
                return;

            info.Version = processor.GetVersion();
            var host = processor.GetHostInfo(out var error);
            if (host == null)
            {
                // A host that answers login but not host info shows that error as its status,
                // though its version is already set.
                info.Status = error.Error;
                return;
            }
            info.DeviceId = host.DeviceId;
            // Missing printer arrays become empty collections; templates, tasks and jobs are
            // assigned as returned and may be null.
            info.Printers = new ObservableCollection<string>(host.Printers ?? new string[0]);
            info.ServicePrinters = new ObservableCollection<PrinterDto>(host.ServicePrinters ?? new PrinterDto[0]);
            info.Templates = host.Templates;
            info.Tasks = host.Tasks;
            info.Jobs = host.Jobs;
        }

        private void ServiceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no service selected every detail grid is bound to null, clearing it.
            var service = serviceGrid.SelectedItem as ServiceInfoDto;
            serviceTemplateGrid.ItemsSource = service?.Templates;
            serviceDriversGrid.ItemsSource = service?.Printers;
            servicePrintersGrid.ItemsSource = service?.ServicePrinters;
            serviceTasksGrid.ItemsSource = service?.Tasks;
            serviceJobsGrid.ItemsSource = service?.Jobs;
        }

        /// <summary>
        /// Each call copies all four detail-grid selections onto the selected service, so it holds
        /// every grid's current choice, null where none is selected.
        /// </summary>
        private void ServiceItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(serviceGrid.SelectedItem is ServiceInfoDto service))
                return;
            service.SelectedTemplate = serviceTemplateGrid.SelectedItem as TemplateDto;
            service.SelectedPrinter = servicePrintersGrid.SelectedItem as PrinterDto;
            service.SelectedTask = serviceTasksGrid.SelectedItem as TaskDto;
            service.SelectedJob = serviceJobsGrid.SelectedItem as JobDto;
        }

        /// <summary>
        /// Copies the selected template of the selected service into the local store.
        /// </summary>
        private void DownloadTemplate_Click(object sender, RoutedEventArgs e)
        {
            var service = serviceGrid.SelectedItem as ServiceInfoDto;
            if (service?.SelectedTemplate == null)
            {
                Utils.ShowErrorMessage("Выберите шаблон службы", "Скачать шаблон");
                return;
            }
            // The string "OK" signals success; the body is then a JSON template added to the local
            // store, and any store error reuses the same variable.
            var body = ServiceProcessor(service).GetTemplateById(service.SelectedTemplate.TemplateId, out string error);
            if (error != "OK")
                Utils.ShowErrorMessage(error, "Скачать шаблон");
            else if (!TemplateService.AddTemplate(JsonConvert.DeserializeObject<Template>(body), out error))
                Utils.ShowErrorMessage(error, "Скачать шаблон");
            // Refreshes even after a failure, re-querying the host.
            RefreshTemplates(service);
        }

        /// <summary>
        /// Sends the selected local template to the selected service.
        /// </summary>
        private void UploadTemplate_Click(object sender, RoutedEventArgs e)
        {
            var service = serviceGrid.SelectedItem as ServiceInfoDto;
            if (service == null || !(localTemplateGrid.SelectedItem is Template template))
            {
                Utils.ShowErrorMessage("Выберите службу и локальный шаблон", "Загрузить шаблон");
                return;
            }
            // Serialized with the camel-case settings before being sent to the service.
            if (!ServiceProcessor(service).AddTemplate(JsonConvert.SerializeObject(template, _serializerSettings), out string error))
                Utils.ShowErrorMessage(error, "Загрузить шаблон");
            RefreshTemplates(service);
        }

        /// <summary>
        /// Reloads the local list, re-queries the service and rebinds its template grid to the
        /// freshly loaded templates.
        /// </summary>
        private void RefreshTemplates(ServiceInfoDto service)
        {
            localTemplateGrid.ItemsSource = TemplateService.GetTemplates(out _);
            LoadServiceInfo(service);
            serviceTemplateGrid.ItemsSource = service.Templates;
        }


        /// <summary>
        /// Builds the demo watermark and copies its settings into the report's existing watermark;
        /// the text is what PrinterProgress compares to recognise the demo mark. TextTransparency
        /// runs from 0 to 255, so 150 is partly see-through, and ShowBehind false draws it over the
        /// content.
        /// </summary>
        public void SetTextWatermark(DevExpress.XtraReports.IReport report)
        {
            Watermark watermark = new Watermark();
            watermark.Text = $"ДЕМО-ВЕРСИЯ";
            watermark.TextDirection = DirectionMode.ForwardDiagonal;
            watermark.Font = new Font("ARRIAL", 40);
            watermark.ForeColor = System.Drawing.Color.Red;
            watermark.TextTransparency = 150;
            watermark.ShowBehind = false;
            // Only the watermark's settings change; DrawWatermark is left as it was on the report.
            report.Watermark.CopyFrom(watermark);
        }
    }
}
