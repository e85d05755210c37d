/*
 * Saves the report open in a report designer as a named template, either to a local template store
 * or to a remote server through an API client. The constructor reads the server connection info
 * and tries to log in, and the result fixes IsLocalMode for the lifetime of the instance.
 * OnSaveTemplate checks and normalizes the name, then writes the layout to a .repx file in the
 * working directory. It can strip scripts from that file, renders a JPEG preview from a fresh
 * report loaded from it, and classifies the data source. It then rewrites script references to the
 * new name and sends the encoded layout to the chosen store. A finished or failed save and the
 * close command both call the view-supplied Close callback with true, but a rejected name returns
 * without closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.NetworkConnector;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.NLEDto;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.WelvaRia.Util;
using BraroLin.DraleRa.WelvaRia.View;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel
{
    /// <summary>
    /// Deriving from DependencyObject makes TemplateName, IsSaveScripts and Close bindable
    /// dependency properties. The remaining properties are plain auto-properties that raise no
    /// change notification.
    /// </summary>
    public class SaveTemplateViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Единыч логгирования
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Настройки сериализации в JSON
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Родительское окно
        /// </summary>
        private Window _owner;

        #region Публичные свойства

        public DevExpress.Xpf.Reports.UserDesigner.ReportDesigner _designer { get; set; }
        public DevExpress.Xpf.Reports.UserDesigner.ReportDesigner Designer { get; set; }
        /// <summary>
        /// Filled by the constructor and reused in remote mode to build a second API client for the
        /// actual save.
        /// </summary>
        public NLEServerInfo ServerInfo { get; set; }

        /// <summary>
        /// Set once in the constructor. It is true when the server info is null, the registry read
        /// reports a nonzero error code, or the login returns a nonzero error code. In that case
        /// the save checks for duplicates locally and writes through TemplateService.
        /// </summary>
        public bool IsLocalMode { get; set; }

        /// <summary>
        /// The empty-string default means the name check in OnSaveTemplate rejects a save until the
        /// user enters a name.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty = DependencyProperty.Register(
           "TemplateName", typeof(string), typeof(SaveTemplateViewModel), new PropertyMetadata(String.Empty));
        public string TemplateName
        {
            get { return (string)GetValue(TemplateNameProperty); }
            set { SetValue(TemplateNameProperty, value); }
        }

        /// <summary>
        /// Флаг сохранения скриптов
        /// </summary>
        public static readonly DependencyProperty IsSaveScriptsProperty = DependencyProperty.Register(
           "IsSaveScripts", typeof(bool), typeof(SaveTemplateViewModel), new PropertyMetadata(false));
        /// <summary>
        /// The constructor sets this to true, overriding the false metadata default. When it is
        /// false, the ScriptsSource attribute is removed from the saved layout before the preview
        /// and the stored body are produced.
        /// </summary>
        public bool IsSaveScripts
        {
            get { return (bool)GetValue(IsSaveScriptsProperty); }
            set { SetValue(IsSaveScriptsProperty, value); }
        }

        /// <summary>
        /// Команда сохранения шаблона
        /// </summary>
        public DelegateCommand SaveTemplateCommand { get; set; }

        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        public DelegateCommand CloseCommand { get; set; }
        #endregion

        #region Конструкторы
        /// <summary>
        /// Конструктор SaveTemplateViewModel
        /// </summary>
        /// <param name="window"></param>
        /// <param name="designer"></param>
        public SaveTemplateViewModel(Window window, DevExpress.Xpf.Reports.UserDesigner.ReportDesigner designer)
        {
            // An exception here is only logged. Fields assigned after the failing step keep their
            // defaults, so IsLocalMode stays false if the failure comes before any branch below
            // sets it.
            try
            {
                _log = LogManager.GetLogger(GetType());

                _owner = window;
                _designer = designer;

                SaveTemplateCommand = new DelegateCommand(OnSaveTemplate, null);
                CloseCommand = new DelegateCommand(OnClose, null);

                _serializerSettings = new JsonSerializerSettings();
                // Camel casing makes the DTO's TemplateName property serialize as "templateName"
                // in the request body.
                _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                ServerInfo = RegistersService.GetServerInfo(out var err);
                IsSaveScripts = true;
                // The null check comes first, so err is inspected only when server info was
                // returned.
                if (ServerInfo != null && err.ErrorCode == 0)
                {
                    // This client is used only to test the login and choose the mode; the save
                    // creates a new one.
                    var processor = new NLEApiProcessor(ServerInfo.User, ServerInfo.Password, ServerInfo.ServerAddress);
                    if (processor.Login().Error.ErrorCode != 0)
                    {
                        IsLocalMode = true; 
                    }
                    else
                    {
                        IsLocalMode = false;
                    }
                    
                }
                else
                {
                    IsLocalMode = true;
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
            }
        }
        #endregion

        #region Обработчики событий

        /// <summary>
        /// Сохранеие шаблона
        /// </summary>
        public void OnSaveTemplate()
        {
            try
            {
                // The name must be non-empty and start with a letter. Char.IsLetter accepts any
                // Unicode letter, so "Метка" passes, while "1abc" and "_x" are rejected and the
                // dialog stays open.
                if (string.IsNullOrEmpty(TemplateName) || !Char.IsLetter(TemplateName.First()))
                {
                    Utils.ShowErrorMessage("Имя шаблона не соответствует правилам именования: Имя шаблона не можеть начинаться с цифры, а также содержать в себе спецсимволы.", "Ошибка");
                    return;
                }
                // Each run of non-word characters becomes one underscore. For example, "Label 2
                // (new)" becomes "Label_2_new_", and this normalized value is written back to the
                // bound property.
                TemplateName = Regex.Replace(TemplateName, @"\W+", "_", RegexOptions.IgnoreCase);

                if (IsLocalMode)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    // Only local mode checks for an existing template, using an exact,
                    // case-sensitive name match; remote mode sends the template without this
                    // check.
                    var templates = TemplateService.GetTemplates(out var err).Where(t => t.TemplateName == TemplateName);
#pragma warning restore CS0618 // Type or member is obsolete
                    if (templates.Count() > 0)
                    {
                        Utils.ShowErrorMessage("Сохранение запрещено, в базе уже существует шаблон с именем " + TemplateName, "Ошибка");
                        return;
                    }
                }

                // Every save gets a new id, including a repeat save under the same name.
                string templateId = Guid.NewGuid().ToString();
                const string imageDir = @"c:\ProgramData\dorromex\NLPrintService\previews";
                if (!Directory.Exists(imageDir))
                {
                    Directory.CreateDirectory(imageDir);
                }

                // The scripts still refer to the report by the name it had before this save; a report
                // without a name has no such references.
                string previousReportName = string.IsNullOrEmpty(_designer.ActiveDocument.Report.Name) ? TemplateName : _designer.ActiveDocument.Report.Name;
                // The id is assigned to the report before the layout is written, so it is part of
                // the serialized layout.
                _designer.ActiveDocument.Report.Bookmark = templateId;// Присвоили временное имя
                _designer.ActiveDocument.Report.DisplayName = TemplateName;
                // The new name must be on the report before SaveLayoutToXml so that the written
                // Name attribute matches the replacements made below.
                _designer.ActiveDocument.Report.Name = TemplateName;

                // The path is relative, so the file is written to the current working directory
                // and overwritten by any later save under the same name.
                _designer.ActiveDocument.Report.SaveLayoutToXml(TemplateName + ".repx");
                _log.Info("Save layout OK!");

                StreamReader tempRead = new StreamReader(TemplateName + ".repx");
                string templateBody = tempRead.ReadToEnd();
                templateBody = templateBody.Replace("Name=\"" + _designer.ActiveDocument.Report.Name + "\"", "Name=\"" + TemplateName + "\"");
                tempRead.Close();

                if (!IsSaveScripts)
                {
                    // The attribute is removed in the file on disk, which is what both the preview
                    // report and the later re-read use.
                    var xDoc = XDocument.Load(TemplateName + ".repx");
                    var layoutSerializer = xDoc.Element("XtraReportsLayoutSerializer");

                    if (layoutSerializer != null && layoutSerializer.Attribute("ScriptsSource") != null)
                    {
                        layoutSerializer.Attribute("ScriptsSource").Remove();
                        xDoc.Save(TemplateName + ".repx");
                    }
                }

                // The preview is built from a separate report loaded from the saved file, so it
                // reflects the stored layout rather than the designer's in-memory report.
                var tempReport = new DevExpress.XtraReports.UI.XtraReport();
                tempReport.LoadLayoutFromXml(TemplateName + ".repx");
                _log.Info("Load layout OK!");

                tempReport.CreateDocument();
                _log.Info("Create document OK!");

                // If the export throws, the preview stays an empty string and the save continues.
                string previewImage = "";
                try
                {
                    MemoryStream save = new MemoryStream();
                    tempReport.ExportToImage(save, ImageFormat.Jpeg);
                    previewImage = save.ConvertToBase64();
                }
                catch (Exception)
                {
                }

                // A data source that matches none of the three checked types, or no data source at
                // all, keeps code 0.
                int templateType = 0; // 0 - none 1 - excel 2 - json 3 - sql
                if (_designer.ActiveDocument.Report.DataSource != null)
                {
                    if (_designer.ActiveDocument.Report.DataSource is DevExpress.DataAccess.Json.JsonDataSource)
                    {
                        templateType = 2;
                    }
                    if (_designer.ActiveDocument.Report.DataSource is DevExpress.DataAccess.Excel.ExcelDataSource)
                    {
                        templateType = 1;
                    }
                    if (_designer.ActiveDocument.Report.DataSource is DevExpress.DataAccess.Sql.SqlDataSource)
                    {
                        templateType = 3;
                    }
                }

                // The file is re-read so that the stored body includes any script removal made
                // above.
                StreamReader tempRead1 = new StreamReader(TemplateName + ".repx");
                templateBody = tempRead1.ReadToEnd();
                tempRead1.Close();
                templateBody = templateBody.Replace("Name=\"" + _designer.ActiveDocument.Report.Name + "\"", "Name=\"" + TemplateName + "\"");
                // Script references move from the old report name to the new one. For example, old
                // "Report1" and new "Labels" turn "Report1_BeforePrint" into "Labels_BeforePrint";
                // when the two names are equal these replacements change nothing.
                templateBody = templateBody.Replace(previousReportName + ".GetCurrentColumnValue", TemplateName + ".GetCurrentColumnValue");
                templateBody = templateBody.Replace(previousReportName + "_BeforePrint", TemplateName + "_BeforePrint");

                // The encoded text becomes TemplateBody in both storage paths.
                string templateBase64 = templateBody.EncodeBase64();
                _log.Info("Prepead to save in storage OK!");

                if (IsLocalMode)
                {
                    // The error output of AddTemplate is discarded, so the success message and the
                    // ActiveTemplateId update follow regardless of its result.
                    TemplateService.AddTemplate(new Template
                    {
                        TemplateName = TemplateName,
                        TemplateId = templateId,
                        TemplateBody = templateBase64,
                        TemplateType = templateType,
                        Preview = previewImage
                    }, out _);

                    RegistersService.SetRegisterValueByName("ActiveTemplateId", templateId, out _);
                    Utils.ShowInfoMessage("Шаблон " + TemplateName + " сохранен ", "Информация");
                }
                else
                {
                    _log.Info("Remote mode OK!");
                    var processor = new NLEApiProcessor(ServerInfo.User, ServerInfo.Password, ServerInfo.ServerAddress);
                    NLETemplateDto template = new NLETemplateDto();
                    template.TemplateName = TemplateName;
                    template.TemplateId = templateId;
                    template.TemplateBody = templateBase64;
                    template.TemplateType = templateType;
                    template.Preview = previewImage;
                    _log.Info("Preparing DTO OK!");

                    // The DTO is serialized with the camel-case settings built in the constructor.
                    var jsonInputDto = JsonConvert.SerializeObject(template, _serializerSettings);
                    _log.Info("Prepear request OK!");

                    // A nonzero error code shows the server's message, but the dialog still closes
                    // afterwards.
                    processor.AddTemplate(jsonInputDto, out NetworkError error);
                    if (error.ErrorCode != 0)
                    {
                        Utils.ShowErrorMessage("Ошибка сохранения шаблона в ЦУ " + error.Error, "Ошибка");
                    }
                    else
                    {
                        Utils.ShowInfoMessage("Шаблон " + TemplateName + " отправлен в хранилище.", "Информация");
                        // The active template id is set only for a template the server stored.
                        RegistersService.SetRegisterValueByName("ActiveTemplateId", templateId, out _);
                    }
                   
                    _designer.ActiveDocument.Report.DisplayName = TemplateName;
                    _designer.ActiveDocument.Report.Name = TemplateName;


                }

                // The dialog closes only after a completed save attempt; a rejected name or a
                // local duplicate returns earlier and keeps it open.
                Close(true);
            }
            catch (Exception ex)
            {

                // The data source failure is recognized by matching text in the exception message,
                // and it gets a localized message instead of the raw one.
                if (ex.Message.Contains("An object assigned to the DataSource property cannot be used as a report's datasource"))
                {
                    Utils.ShowErrorMessage("Заданный источник данных не может быть использован в шаблоне", "Ошибка сохранения шаблона");
                    _log.Error(ex.Message);
                } else
                {
                    Utils.ShowErrorMessage(ex.Message, "Ошибка сохранения шаблона");
                    _log.Error(ex.Message);
                }
                Close(true);
            }
        }

        /// <summary>
        /// закрытие окна редактора
        /// </summary>
        public void OnClose()
        {
            // Closing uses the same callback and argument as the save paths.
            Close(true);
        }
        #endregion

        #region Прочее

        /// <summary>
        /// Действие закрытия окна
        /// </summary>
        public static readonly DependencyProperty CloseProperty = DependencyProperty.Register(
            "Close", typeof(Action<bool>), typeof(SaveTemplateViewModel), new PropertyMetadata(null));

        /// <summary>
        /// The view assigns this callback, and it must be set before either command runs, because
        /// both commands invoke it directly.
        /// </summary>
        public Action<bool> Close
        {
            get { return (Action<bool>)GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
