/*
 * Lists label templates from a print server or from the local database, builds a one-page preview
 * of the selected template, and opens it in the report designer. The constructor loads connection
 * settings, tries to log in, and sets IsLocalMode from the result. That mode then chooses where
 * LoadOpenTemplates reads templates from and where OnRemoveTemplate deletes them. Opening and
 * previewing share one approach: decode the template's Base64 body into a temporary .repx file,
 * load the layout from that file, then delete it. The view assigns the Close callback, and the
 * open and close commands call it to end the dialog.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Container;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.NetworkConnector;
using BraroLin.DraleRa.NetworkConnector.NLEModel.Dto;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BraroLin.DraleRa.WelvaRia.Util;
using log4net;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel
{
    public class OpenTemplateViewModel : DependencyObject, INotifyPropertyChanged
    {
        private readonly ILog _log;
        public static readonly DependencyProperty LocalModeProperty =
           DependencyProperty.Register("IsLocalMode", typeof(bool), typeof(OpenTemplateViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty DemoStickersReportProperty =
            DependencyProperty.Register("DemoStickersReport", typeof(DevExpress.XtraReports.UI.XtraReport), typeof(OpenTemplateViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty OpenTemplatesProperty =
            DependencyProperty.Register("OpenTemplates", typeof(ObservableCollection<Template>), typeof(OpenTemplateViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty OpenTemplateProperty =
          DependencyProperty.Register("SelectedOpenTemplate", typeof(Template), typeof(OpenTemplateViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentPreviewProperty =
            DependencyProperty.Register("CurrentPreview", typeof(string), typeof(OpenTemplateViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Camel-case serializer settings, built in the constructor.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        private Window _owner;

        public bool IsLocalMode
        {
            get => (bool)GetValue(LocalModeProperty);

            set => SetValue(LocalModeProperty, value);
        }

        public DevExpress.XtraReports.UI.XtraReport DemoStickersReport
        {
            get => (DevExpress.XtraReports.UI.XtraReport)GetValue(DemoStickersReportProperty);

            set => SetValue(DemoStickersReportProperty, value);

        }

        /// <summary>
        /// Public designer field, separate from _designer, which is the one the open methods use.
        /// </summary>
        public DevExpress.Xpf.Reports.UserDesigner.ReportDesigner _reportDesigner;

        public ObservableCollection<Template> OpenTemplates
        {
            get => (ObservableCollection<Template>)this.GetValue(OpenTemplatesProperty);
            set => this.SetValue(OpenTemplatesProperty, value);

        }

        public Template SelectedOpenTemplate
        {
            get => (Template)this.GetValue(OpenTemplateProperty);
            set => this.SetValue(OpenTemplateProperty, value);
        }

        public string CurrentPreview
        {
            get => (string)GetValue(CurrentPreviewProperty);
            set => SetValue(CurrentPreviewProperty, value);
        }

        public DevExpress.Xpf.Reports.UserDesigner.ReportDesigner _designer;

        /// <summary>
        /// Connection settings and state, read in the constructor. When the constructor finishes,
        /// IsConnected also decides IsLocalMode and the template source.
        /// </summary>
        public NLEServerInfo _serverInfo;

        /// <summary>
        /// Stays null when no server settings were found. It is only called when _serverInfo
        /// reports a connection.
        /// </summary>
        public NLEApiProcessor _apiProcessor;

        public OpenTemplateViewModel(Window window, DevExpress.Xpf.Reports.UserDesigner.ReportDesigner designer, NLEServerInfo server)
        {
            // The server argument is only null-checked here. The fields below are filled from
            // RegistersService.
            if (server == null) server = new NLEServerInfo() { IsConnected = false };

            _log = LogManager.GetLogger(this.GetType());

            _owner = window;
            _designer = designer;

            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings();
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();


            _serverInfo = RegistersService.GetServerInfo(out _);
            OpenTemplateCommand = new DelegateCommand(this.OnOpenTemplate);
            RemoveTemplateCommand = new DelegateCommand(this.OnRemoveTemplate);
            CloseCommand = new DelegateCommand(this.OnClose);
            ChangeTemplateCommand = new DelegateCommand(this.OnChangeTemplate);
            // Fixed logo image path shown before any template preview exists.
            CurrentPreview = "C:\\ProgramData\\Dorromex\\LorvotiaLabel\\main_logo.png";
            // This runs before LoadOpenTemplates, so no template is selected yet. PreviewJsonData
            // stops early with error -2, and that error is discarded.
            OnChangeTemplate();
            // Any exception from building the processor or logging in is swallowed, so IsConnected
            // keeps whatever value it already had.
            try
            {
                DemoStickersReport = new DevExpress.XtraReports.UI.XtraReport();
                if (_serverInfo != null)
                {
                   
                    _apiProcessor = new NLEApiProcessor(_serverInfo.User, _serverInfo.Password, _serverInfo.ServerAddress);

                }
                if (_apiProcessor != null)
                {
                   
                    // A login counts as successful only when the returned error code is 0.
                    if (_apiProcessor.Login().Error.ErrorCode == 0)
                    {
                        
                        _serverInfo.IsConnected = true;
                    }
                }

            }
            catch (Exception)
            {

            }

            if (_serverInfo != null && _serverInfo.IsConnected)
            {
                IsLocalMode = false;
            }
            else
            {
                IsLocalMode = true;
            }

            // Loaded only after IsLocalMode is set, because the list source follows the same
            // connection check.
            LoadOpenTemplates();

        }

        public DelegateCommand OpenTemplateCommand { get; set; }

        public DelegateCommand RemoveTemplateCommand { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        public DelegateCommand ChangeTemplateCommand { get; set; }

        /// <summary>
        /// Steps: write the decoded body to a .repx file under the current directory, named after
        /// the template. Load it, stamp Name and Bookmark (the template id), and save it back so
        /// the file carries both values. Then open the file in the designer, record
        /// ActiveTemplateId in the registry store, and close the dialog. Any exception also closes
        /// the dialog, with no message.
        /// </summary>
        public void OnOpenTemplate()
        {
            try
            {
                var fileName = SelectedOpenTemplate.TemplateName;
                var filePath = TemplateFilePath(fileName);
                using (StreamWriter sw = new StreamWriter(filePath))
                    sw.Write(SelectedOpenTemplate.TemplateBody.DecodeBase64());

                var newReport = new DevExpress.XtraReports.UI.XtraReport();
                newReport.LoadLayoutFromXml(filePath);
                newReport.Name = SelectedOpenTemplate.TemplateName;
                newReport.Bookmark = SelectedOpenTemplate.TemplateId;
                // Deleted before re-saving, so the rewritten layout replaces the decoded one. The
                // file stays on disk after the designer opens it.
                File.Delete(filePath);
                newReport.SaveLayoutToXml(filePath);

                _designer.OpenDocument(filePath);
                RegistersService.SetRegisterValueByName("ActiveTemplateId", SelectedOpenTemplate.TemplateId, out string message);
                Close(true);

            }
            catch (Exception e)
            {
                Close(true);
            }
        }

        /// <summary>
        /// Unlike OnOpenTemplate, this opens the decoded file first and sets Bookmark, DisplayName
        /// and Name on the designer's active report afterwards. It does not close the dialog on
        /// success.
        /// </summary>
        public void OnOpenTemplateById(string templateId)
        {
            try
            {
                // An id not in OpenTemplates yields null. The next line then throws, and the catch
                // closes the dialog.
                SelectedOpenTemplate = OpenTemplates.Where(t => t.TemplateId == templateId).FirstOrDefault();
                string fileName = SelectedOpenTemplate.TemplateName;
                string filePath = TemplateFilePath(fileName);
                using (StreamWriter sw = new StreamWriter(filePath))
                    sw.Write(SelectedOpenTemplate.TemplateBody.DecodeBase64());
                _designer.OpenDocument(filePath);
                // The file is removed right after OpenDocument, so the designer works from what it
                // already loaded.
                File.Delete(filePath);
                _designer.ActiveDocument.Report.Bookmark = SelectedOpenTemplate.TemplateId;
                _designer.ActiveDocument.Report.DisplayName = SelectedOpenTemplate.TemplateName;
                _designer.ActiveDocument.Report.Name = SelectedOpenTemplate.TemplateName;
                RegistersService.SetRegisterValueByName("ActiveTemplateId", SelectedOpenTemplate.TemplateId, out string message);

            }
            catch (Exception e)
            {
                Close(true);
            }

        }

        /// <summary>
        /// Builds "&lt;current directory&gt;\&lt;templateName&gt;.repx" and throws IOException when
        /// the resolved path leaves that directory. GetFullPath resolves ".." segments. For
        /// example, with base "C:\app\" the name "..\x" resolves to "C:\x.repx", which fails the
        /// prefix check.
        /// </summary>
        private static string TemplateFilePath(string templateName)
        {
            // Exactly one trailing separator is kept. Without it, base "C:\app" would also
            // prefix-match "C:\app2\x.repx".
            var baseDir = Path.GetFullPath(Directory.GetCurrentDirectory())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, templateName + ".repx"));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Недопустимое имя шаблона: " + templateName);
            }
            return fullPath;
        }

        public void OnRemoveTemplate()
        {
            try
            {
                // The template is removed where the list comes from: the server when connected,
                // else the local database. Reloading afterwards moves the selection to the first
                // remaining template.
                string removeError = null;
                NetworkError storeError = null;
                // Only the out value from the branch that ran gets set. In local mode removeError
                // stays null, so the message falls back to storeError.
                bool removed = IsLocalMode
                    ? TemplateService.RemoveTemplateById(SelectedOpenTemplate.TemplateId, out storeError)
                    : _apiProcessor.RemoveTemplate(SelectedOpenTemplate.TemplateId, out removeError);
                if (!removed)
                    Utils.ShowErrorMessage("Ошибка удаления шаблона! " + (removeError ?? storeError.Error), "Ошибка");

                // Reloads whether or not the removal succeeded.
                LoadOpenTemplates();
                
            }
            catch (Exception ex)
            {
                Utils.ShowErrorMessage("Ошибка удаления шаблона! " + ex.Message, "Ошибка");
                _log.Error("Ошибка удаления шаблона! " + ex.Message);
            }

        }

        /// <summary>
        /// Bound to template selection changes; it refreshes DemoStickersReport. Every exception is
        /// swallowed, including the one SingleOrDefault throws when more than one window reports
        /// IsActive.
        /// </summary>
        public void OnChangeTemplate()
        {
            try
            {
                var w = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                var image = DevExpress.Mvvm.UI.LayoutTreeHelper.GetVisualChildren(w).OfType<Image>().FirstOrDefault();
                PreviewJsonData(out _);
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Предпросмотр шаблона
        /// </summary>
        public string PreviewJsonData(out NetworkError error)
        {
            // Starts as success (code 0, "OK"). Only the no-selection path (-2) and the exception
            // path (3) change it.
            error = new NetworkError
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                // A fresh GUID file name for each call keeps the temporary files of separate
                // previews from colliding.
                var sessionId = Guid.NewGuid().ToString();

                if (!System.IO.Directory.Exists(
                        "c:\\ProgramData\\dorromex\\NLPrintService\\previews"))
                {
                    System.IO.Directory.CreateDirectory("c:\\ProgramData\\dorromex\\NLPrintService\\previews");
                }

                if (!System.IO.Directory.Exists("c:\\ProgramData\\dorromex\\NLPrintService\\TempReports"))
                {
                    System.IO.Directory.CreateDirectory("c:\\ProgramData\\dorromex\\NLPrintService\\TempReports");
                }

                // Checked after the folders are created, so they exist even when nothing is
                // selected.
                if (SelectedOpenTemplate ==null)
                {
                    error.ErrorCode = -2;
                    error.Error = "Шаблон не выбран";
                    return "";
                }
                using (StreamWriter sw = new StreamWriter(@"c:\ProgramData\dorromex\NLPrintService\TempReports\" + sessionId + @".repx"))
                    sw.Write(SelectedOpenTemplate.TemplateBody.DecodeBase64());

                // A new report object is assigned, so a view bound to DemoStickersReport receives
                // the new instance.
                DemoStickersReport = new DevExpress.XtraReports.UI.XtraReport();
                DemoStickersReport.LoadLayoutFromXml(@"c:\ProgramData\dorromex\NLPrintService\TempReports\" + sessionId + @".repx");


                if (System.IO.File.Exists(@"c:\ProgramData\dorromex\NLPrintService\TempReports\" + sessionId + @".repx"))
                {
                    // A failed delete is ignored. The layout is already in memory, so the preview
                    // still proceeds.
                    try
                    {
                        System.IO.File.Delete(@"c:\ProgramData\dorromex\NLPrintService\TempReports\" + sessionId + @".repx");

                    }
                    catch (Exception e)
                    {

                    }

                }


                DemoStickersReport.CreateDocument();
                var pageCount = DemoStickersReport.Pages.Count();
                // Keeps only the last page. For example, with 3 pages the loop runs twice, each
                // time removing index 0, which leaves the original third page.
                for (var i = 0; i < pageCount - 1; i++)
                {
                    DemoStickersReport.Pages.RemoveAt(0);
                }

                // The string result is empty on every path; callers read the outcome from error.
                return "";
            }
            catch (Exception e)
            {
                error = new NetworkError { ErrorCode = 3, Error = "Внутренняя ошибка создания предпросмотра: " + e.Message };
                return "";
            }
        }

        public void OnClose()
        {
            Close(true);
        }

        /// <summary>
        /// Callback assigned by the view; the view model calls it with true to end the dialog.
        /// </summary>
        public Action<bool> Close
        {
            get => (Action<bool>)GetValue(CloseProperty);
            
            set => SetValue(CloseProperty, value);
        }
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(Action<bool>), typeof(OpenTemplateViewModel), new PropertyMetadata(null, null));

        /// <summary>
        /// Copies the six fields of a server DTO into the database Template type, so both sources
        /// fill one collection type.
        /// </summary>
        private static Template FromDto(NLETemplateDto dto)
        {
            return new Template
            {
                TemplateId = dto.TemplateId,
                TemplateBody = dto.TemplateBody,
                DataSource = dto.DataSource,
                TemplateName = dto.TemplateName,
                TemplateType = dto.TemplateType,
                TemplateTypeName = dto.TemplateTypeName
                
            };
        }

        /// <summary>
        /// Each call replaces the collection instance, so bindings pick up the new list. The source
        /// follows the same IsConnected check the constructor used, and the out errors from both
        /// sources are discarded.
        /// </summary>
        private void LoadOpenTemplates()
        {
            this.OpenTemplates = new ObservableCollection<Template>();
            try
            {
                
                if (_serverInfo != null && _serverInfo.IsConnected)
                {
                   
                    foreach (var template in _apiProcessor.GetAllTemplates(out _))
                    {
                       
                        this.OpenTemplates.Add(FromDto(template));
                    } 
                }
                else
                {
                    foreach (var template in TemplateService.GetTemplates(out _))
                    {
                        this.OpenTemplates.Add(template);
                    }                   
                        
                }

                // Selects the first template. When the list is empty, the previous selection is
                // left as it is.
                if (OpenTemplates.Count > 0) this.SelectedOpenTemplate = this.OpenTemplates.FirstOrDefault();

            }
            catch (Exception ex)
            {
                // On failure the collection keeps whatever items were added before the exception.
                Utils.ShowErrorMessage("Ошибка загрузки шаблонов! " + ex.Message + " ", "Ошибка");
                _log.Error("Ошибка загрузки шаблонов! " + ex.Message + " ");
                return;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
