/*
 * Backs the export screen, where one command writes either the product directory or the marking
 * codes to a new file in the configured export directory. OnExportKm chooses between them using
 * IsNomenclatureExport. The marking-code export loads every code from the database context. When
 * IsCheckDate is set, it keeps only codes whose printed timestamp falls between BeginPrintedDate
 * and EndPrintedDate by calendar date. Each export method catches its own failures and hands back
 * a user-facing message through an out parameter, which OnExportKm shows and logs. Flags and dates
 * raise PropertyChanged themselves, while the export model, product list and selections are WPF
 * dependency properties.
 */
using CsvHelper;
using log4net;

using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.Model.Entities;
using BraroLin.DraleRa.WelvaRia.Util;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace BraroLin.DraleRa.WelvaRia.ViewModel
{
    /// <summary>
    /// Модель представления для раздела "Экспорт"
    /// </summary>
    internal class ExportViewModel: DependencyObject, INotifyPropertyChanged
    {
        #region PrivateFields
        /// <summary>
        /// Logger named after the runtime type; every catch block in the class writes to it.
        /// </summary>
        private readonly ILog _log;
        private readonly CommonModel _model;
        #endregion

        #region PrivateProperties
        /// <summary>
        /// Read by the marking-code filter for each row; while false, the date range is ignored and
        /// IsPrintedInRange is never called.
        /// </summary>
        private volatile bool _isCheckDate;
        /// <summary>
        /// Picks which export OnExportKm runs: true writes the product directory CSV, false writes
        /// the marking codes.
        /// </summary>
        private bool _isNomenclatureExport;
        /// <summary>
        /// Begin and end bound the printed-date filter inclusively, and only their Date parts are
        /// compared, so the time of day stored here has no effect on which codes are kept.
        /// </summary>
        private DateTime _beginPrintedDate;
        private DateTime _endPrintedDate;
        private DateTime _productExpireDate;
        #endregion

        #region PublicProperties
        /// <summary>
        /// Переключатель диапазона выгрузки
        /// </summary>
        public bool IsCheckDate
        {
            get
            {
                return _isCheckDate;
            }

            set
            {
                _isCheckDate = value;
                OnPropertyChanged("IsCheckDate");
            }
        }

        /// <summary>
        /// Признак выгрузки справочника номенклатуры
        /// </summary>
        public bool IsNomenclatureExport
        {
            get
            {
                return _isNomenclatureExport;
            }

            set
            {
                _isNomenclatureExport = value;
                OnPropertyChanged("IsNomenclatureExport");
            }
        }

        /// <summary>
        /// Начальная дата диапазона выгрузки
        /// </summary>
        public DateTime BeginPrintedDate
        {
            get
            {
                return _beginPrintedDate;
            }

            set
            {
                _beginPrintedDate = value;
                OnPropertyChanged("BeginPrintedDate");
            }
        }

        /// <summary>
        /// Конечная дата диапазона выгрузки
        /// </summary>
        public DateTime EndPrintedDate
        {
            get
            {
                return _endPrintedDate;
            }

            set
            {
                _endPrintedDate = value;
                OnPropertyChanged("EndPrintedDate");
            }
        }

        /// <summary>
        /// Срок годности
        /// </summary>
        public DateTime ProductExpireDate
        {
            get
            {
                return _productExpireDate;
            }

            set
            {
                _productExpireDate = value;
                OnPropertyChanged("ProductExpireDate");
            }
        }

        /// <summary>
        /// Параметры формирования файла выгрузки
        /// </summary>
        public CreateExportModel ExportModel
        {
            get { return (CreateExportModel)GetValue(CreateExportModelProperty); }
            set { SetValue(CreateExportModelProperty, value); }
        }

        /// <summary>
        /// Выделенная смена
        /// </summary>
        public ShiftNumberWrapper SelectedShiftNumber
        {
            get { return (ShiftNumberWrapper)GetValue(SelectedShiftNumberProperty); }
            set { SetValue(SelectedShiftNumberProperty, value); }
        }

        /// <summary>
        /// Выделенный Gtin(никаких действий с ним в базовой конфигурации не производится)
        /// </summary>
        public DataBase.Model.Dto.ProductDto SelectedExportProduct
        {
            get { return (DataBase.Model.Dto.ProductDto)GetValue(ExportProductProperty); }
            set { SetValue(ExportProductProperty, value); }
        }

        /// <summary>
        /// Доступные Gtin
        /// </summary>
        public ObservableCollection<DataBase.Model.Dto.ProductDto> ExportProducts
        {
            get { return (ObservableCollection<DataBase.Model.Dto.ProductDto>)GetValue(ExportProductsProperty); }
            set { SetValue(ExportProductsProperty, value); }
        }
        #endregion

        #region DependencyProperty
        /// <summary>
        /// Each registered name matches its CLR wrapper above so bindings resolve; with no metadata
        /// given, the default is null until the constructor assigns a value.
        /// </summary>
        public static readonly DependencyProperty CreateExportModelProperty =
            DependencyProperty.Register("ExportModel", typeof(CreateExportModel), typeof(ExportViewModel));

        public static readonly DependencyProperty SelectedShiftNumberProperty =
            DependencyProperty.Register("SelectedShiftNumber", typeof(ShiftNumberWrapper), typeof(ExportViewModel));

        /// <summary>
        /// Registered under SelectedExportProduct, the wrapper's name, rather than the field's
        /// name.
        /// </summary>
        public static readonly DependencyProperty ExportProductProperty =
            DependencyProperty.Register("SelectedExportProduct", typeof(DataBase.Model.Dto.ProductDto), typeof(ExportViewModel));

        public static readonly DependencyProperty ExportProductsProperty =
            DependencyProperty.Register("ExportProducts", typeof(ObservableCollection<DataBase.Model.Dto.ProductDto>), typeof(ExportViewModel));
        #endregion

        #region PublicEvent
        /// <summary>
        /// Событие необходимое для биндинга
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Commands
        /// <summary>
        /// Команда изменяющая параметры формирования файла
        /// </summary>
        public DelegateCommand ChangeExportTypeCommand { get; set; }

        /// <summary>
        /// Команда выбора gtin
        /// </summary>
        public DelegateCommand ChangeExportProductCommand { get; set; }

        /// <summary>
        /// Команда выгрузки кодов маркировок
        /// </summary>
        public DelegateCommand ExportKmCommand { get; set; }

        /// <summary>
        /// Команда формирующая ПФ (Производственный файл)
        /// </summary>
        public DelegateCommand GetReceiptCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="model">Модель представления верхнего уровня</param>
        /// <param name="categoryId">Идентификатор группы номенклатур</param>
        public ExportViewModel(CommonModel model, int categoryId)
        {
            _log = LogManager.GetLogger(this.GetType());
            _model = model;

            // Both ends default to the current day, so turning on IsCheckDate without editing the
            // dates exports only codes printed today.
            BeginPrintedDate = DateTime.Now;
            EndPrintedDate = DateTime.Now;

            // Created before the try block, so ExportModel is set even if the command or list
            // setup below fails.
            ExportModel = new CreateExportModel();
            try
            {
                // Bound to OnExportKm, which decides between the two exports.
                ExportKmCommand = new DelegateCommand(OnExportKm, null);

                // The collection has to exist before LoadGtins, which clears and refills it.
                ExportProducts = new ObservableCollection<DataBase.Model.Dto.ProductDto>();
                LoadGtins();
            }
            catch (Exception exception)
            {
                _log.Error("Произошла ошибка при инициализации раздела 'Экспорт'", exception);
            }
        }
        #endregion

        #region PrivateMethods
        private void ExportMarkingCodes(out string exportError)
        {
            try
            {
                // One code a line; with the date range on, only the codes printed within it.
                string filePath = ExportFilePath("MarkingCodes", "txt");
                using (var db = new CsmDatabaseContext())
                {
                    // ToList loads every code row first, so the filter, including the C# call to
                    // IsPrintedInRange, runs in memory; with IsCheckDate false the short-circuit
                    // keeps all rows without parsing any timestamp.
                    var codes = db.Codes.ToList().Where(c => !IsCheckDate || IsPrintedInRange(c.PrintedTimestamp)).Select(c => c.MarkingCode);
                    // An existing file at this path is overwritten, and an empty selection still
                    // produces an empty file.
                    File.WriteAllLines(filePath, codes);
                }
                // On success the message carries the full path so the user can find the file.
                exportError = "Данные успешно экспортированы в файл " + filePath;
            }
            catch (Exception exception)
            {
                _log.Error("Ошибка экспорта данных", exception);
                // Logged and not rethrown, so OnExportKm shows this text through its information
                // dialog like a success message.
                exportError = "Ошибка экспорта данных";
            }
        }

        private void ExportNomenclature(out string exportError)
        {
            try
            {
                // The same ';' CSV that the import reads.
                string filePath = ExportFilePath("Nomenclature", "csv");
                using (var writer = new StreamWriter(filePath))
                using (var csv = new CsvWriter(writer))
                {
                    csv.Configuration.Delimiter = ";";
                    // Each product becomes a ClientNomenclatureBase with Gtin and ProductName, the
                    // same type ImportViewModel maps rows to. The service's error text is
                    // discarded, so the file holds whatever GetProducts returns.
                    csv.WriteRecords(ProductsService.GetProducts(out _).Select(p => new ClientNomenclatureBase { Gtin = p.Gtin, ProductName = p.Name }));
                }
                exportError = "Справочник успешно экспортирован в файл " + filePath;
            }
            catch (Exception exception)
            {
                _log.Error("Ошибка экспорта справочника номенклатуры", exception);
                exportError = "Ошибка экспорта справочника номенклатуры";
            }
        }

        /// <summary>
        /// Builds name_yyyyMMdd_HHmmss.extension inside the configured export directory, creating
        /// the directory first when it is missing. For example, Nomenclature and csv give
        /// Nomenclature_, the date, an underscore, the time to the second, then .csv. Two exports
        /// of one kind within the same second therefore resolve to the same path.
        /// </summary>
        private static string ExportFilePath(string name, string extension)
        {
            string directory = CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory;
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, $"{name}_{DateTime.Now:yyyyMMdd_HHmmss}.{extension}");
        }

        /// <summary>
        /// True only when the stored text parses with DateTime.TryParse under the current culture
        /// and its calendar date lies within both bounds inclusive; unparseable or empty text is
        /// excluded. With both bounds on one day, a code printed at 23:59 that day passes and one
        /// at 00:00 the next day does not. A begin date after the end date lets nothing through.
        /// </summary>
        private bool IsPrintedInRange(string printedTimestamp)
        {
            return DateTime.TryParse(printedTimestamp, out DateTime printed)
                   && printed.Date >= BeginPrintedDate.Date && printed.Date <= EndPrintedDate.Date;
        }

        /// <summary>
        /// Resets ExportProducts to the single 'Все продукты' entry with an empty Gtin; errors are
        /// logged and swallowed so the constructor carries on.
        /// </summary>
        private void LoadGtins()
        {
            try
            {
                ExportProducts.Clear();

                //UI
                ExportProducts.Add(new DataBase.Model.Dto.ProductDto() {Gtin = "", Name = "Все продукты"});
            }
            catch (Exception exception)
            {
                _log.Error("Ошибка загрузки доступных GTIN", exception);
            }
        }
        #endregion

        #region CommandsMethods
        /// <summary>
        /// Метод выгрузки кодов маркировок
        /// </summary>
        public void OnExportKm()
        {
            // Both branches catch their own errors and fill exportError with either a success or a
            // failure text, so one info dialog and one log line cover every outcome; this catch
            // only sees exceptions raised outside them, such as from showing the message.
            try
            {
                string exportError;

                if (IsNomenclatureExport)
                {
                    ExportNomenclature(out exportError);
                }
                else
                {
                    ExportMarkingCodes(out exportError);
                }

                Utils.ShowInfoMessage(exportError, "Информация");
                _log.Info(exportError);
            }
            catch (Exception exception)
            {
                _log.Error("Ошибка экспорта кодов маркировки", exception);
                Utils.ShowErrorMessage(exception.Message, "Ошибка экспорта кодов маркировки");
            }
        }
        #endregion

        #region PublicMethods
        /// <summary>
        /// Метод необходимый для биндинга
        /// </summary>
        /// <param name="propertyName">Название свойства</param>
        public void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
