/*
 * Backs the import screen: the user picks a .csv file through SelectImportFileCommand, then
 * OkCommand reads it as ';'-separated rows under a header row and maps each row to
 * ClientNomenclatureBase. The rows are then saved as products through ProductsService. After a
 * successful save, LoadGtins rebuilds ImportProducts so the new entries appear after the 'Все
 * продукты' placeholder. FilePath is the state shared by the two commands and starts empty.
 * Reading and saving failures are caught, shown in a dialog and logged rather than thrown.
 */
using CsvHelper;
using CsvHelper.Configuration;
using log4net;
using Microsoft.Win32;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace BraroLin.DraleRa.WelvaRia.ViewModel
{
    /// <summary>
    /// Представление для раздела "Документы"
    /// </summary>
    internal class ImportViewModel: DependencyObject, INotifyPropertyChanged
    {
        #region PrivateFields
        private readonly ILog _log;
        private readonly CommonModel _model;
        #endregion

        #region PrivateProperties
        /// <summary>
        /// Plain field behind IsNeedCodeStatus, which notifies through PropertyChanged rather than
        /// through the dependency property system.
        /// </summary>
        private bool _isNeedCodeStatus;
        #endregion 

        #region PublicProperties
        /// <summary>
        /// Лист ошибок при загрузке
        /// </summary>
        public List<string> importErrors { get; set; }

        /// <summary>
        /// Переключатель отображения колонок с Сгтинами и статусами
        /// </summary>
        public bool IsNeedCodeStatus
        {
            get
            {
                return _isNeedCodeStatus;
            }

            set
            {
                _isNeedCodeStatus = value;
                OnPropertyChanged("IsNeedCodeStatus");
            }
        }

        /// <summary>
        /// Выделенный Gtin
        /// </summary>
        public DataBase.Model.Dto.ProductDto SelectedImportProduct
        {
            get { return (DataBase.Model.Dto.ProductDto)GetValue(ImportProductProperty); }
            set { SetValue(ImportProductProperty, value); }
        }

        /// <summary>
        ///  Доступные Gtin
        /// </summary>
        public ObservableCollection<DataBase.Model.Dto.ProductDto> ImportProducts
        {
            get { return (ObservableCollection<DataBase.Model.Dto.ProductDto>)GetValue(ImportProductsProperty); }
            set { SetValue(ImportProductsProperty, value); }
        }

        /// <summary>
        /// Путь к файлу импорта
        /// </summary>
        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty ImportProductProperty =
          DependencyProperty.Register("SelectedImportProduct", typeof(DataBase.Model.Dto.ProductDto), typeof(ImportViewModel));

        public static readonly DependencyProperty ImportProductsProperty =
            DependencyProperty.Register("ImportProducts", typeof(ObservableCollection<DataBase.Model.Dto.ProductDto>), typeof(ImportViewModel));

        /// <summary>
        /// Defaults to an empty string; importing before a file is chosen makes the StreamReader
        /// constructor throw, which ImportNomenclature catches and reports.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register("FilePath", typeof(string), typeof(ImportViewModel), new PropertyMetadata(string.Empty));
        #endregion

        #region PublicEvent
        /// <summary>
        /// Событие необходимое для биндинга
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Commands
        /// <summary>
        /// Команда изменяющая тип импорта
        /// </summary>
        public DelegateCommand ChangeImportTypeCommand { get; set; }

        /// <summary>
        /// Команда выбора файла для импорта
        /// </summary>
        public DelegateCommand SelectImportFileCommand { get; set; }

        /// <summary>
        /// Команда загрузки данных
        /// </summary>
        public DelegateCommand OkCommand { get; set; }
        #endregion

        #region Constructor
        public ImportViewModel(CommonModel model, int categoryId)
        {
            _log = LogManager.GetLogger(this.GetType());
            _model = model;

            try
            {               
                importErrors = new List<string>();
                SelectImportFileCommand = new DelegateCommand(OnSelectImportFile, null);
                // The result message is discarded here; the user hears about the outcome only
                // through the dialogs ImportNomenclature shows itself.
                OkCommand = new DelegateCommand(() => ImportNomenclature<Model.Entities.ClientNomenclatureBase>(out _), null);

                // Must exist before LoadGtins, which clears and fills it.
                ImportProducts = new ObservableCollection<DataBase.Model.Dto.ProductDto>();
                LoadGtins();
                // Selects the first entry, the placeholder; ElementAtOrDefault yields null instead
                // of throwing if the list is empty.
                SelectedImportProduct = ImportProducts.ElementAtOrDefault(0);

            }
            catch (Exception exception)
            {
                _log.Error("Произошла ошибка при инициализации раздела 'Документы'", exception);
            }
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Метод загружает доступные Gtin
        /// </summary>
        private void LoadGtins()
        {
            try
            {
                // Clearing first keeps repeated calls, such as the reload after an import, from
                // duplicating entries; if GetProducts throws, only the placeholder remains because
                // the error is logged and swallowed.
                ImportProducts.Clear();
                //UI
                ImportProducts.Add(new DataBase.Model.Dto.ProductDto() { Gtin = "", Name = "Все продукты" });

                // The service's error text is dropped via out _; each returned product is
                // converted through ProductDto.FromModel.
                foreach (var product in DataBase.Services.ProductsService.GetProducts(out _))
                {
                    ImportProducts.Add(DataBase.Model.Dto.ProductDto.FromModel(product));
                }
            }
            catch (Exception exception)
            {
                _log.Error("Ошибка загрузки доступных GTIN", exception);
            }
        }
        /// <summary>
        /// Метод импортирует справочник номенклатуры
        /// </summary>
        /// <param name="loadErrorMessage">Сообщение о результате загрузки</param>
        private void ImportNomenclature<T>(out string loadErrorMessage)
        {
            // Preset to success; only the catch block overwrites it.
            loadErrorMessage = "Импорт завершен успешно";
            try
            {
                // True turns on byte-order-mark detection, so files starting with a UTF-8 or
                // UTF-16 BOM decode accordingly.
                using (var reader = new StreamReader(FilePath, true))
                {
                    using (var csv = new CsvReader(reader))
                    {
                        csv.Configuration.Delimiter = ";";
                        // Read followed by ReadHeader consumes the first row as the header, which
                        // GetRecord then uses to map columns to members of T by name.
                        csv.Read();
                        csv.ReadHeader();

                        //Читаем каждую запись в файле и добавляем данные в список 
                        var newNomenclatureItems = new List<T>();
                        // Every later row becomes one T; a row that fails to map throws and aborts
                        // the whole import before anything is saved.
                        while (csv.Read())
                        {
                            var record = csv.GetRecord<T>();
                            newNomenclatureItems.Add(record);
                        }

                        // Each row read is stored as a product before the message; a failure takes the error path.
                        if (!DataBase.Services.ProductsService.SaveProducts(newNomenclatureItems.OfType<Model.Entities.ClientNomenclatureBase>()
                            .Select(item => new DataBase.Model.Entities.Product { Gtin = item.Gtin, Name = item.ProductName }), out string serviceError))
                            throw new InvalidOperationException(serviceError);
                        // Runs only after a successful save, so the selectable list shows the
                        // stored products.
                        LoadGtins();

                        Utils.ShowInfoMessage("Импорт справочника номенклатуры из файла " + FilePath + " успешно завершен", "Информация");
                        _log.Info("Импорт справочника номенклатуры из файла " + FilePath + " успешно завершен");
                    }
                }
            }
            catch (Exception exception)
            {
                // For a failed save this is the service's own error string, carried by the thrown
                // InvalidOperationException.
                loadErrorMessage = exception.Message;
                Utils.ShowInfoMessage("Ошибка импорта справочника номенклатуры из файла " + FilePath, "Информация");
                _log.Error("Ошибка импорта справочника номенклатуры из файла " + FilePath, exception);
            }
        }
        
        private void OnSelectImportFile()
        {
            // Only .csv files are offered; cancelling the dialog leaves FilePath unchanged.
            var openFileDialog = new OpenFileDialog() { Filter = "Import files (*.csv)|*.csv" };
            if (openFileDialog.ShowDialog() == true)
            {
                FilePath = openFileDialog.FileName;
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
