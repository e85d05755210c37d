/*
 * Asks the user for a name and saves the current field mapping of a PrintingModel under it.
 * MappingName is a plain field-backed property, so it raises PropertyChanged itself for bindings.
 * Close is a callback the view assigns, and it ends the dialog after a successful save.
 */
using BraroLin.DraleRa.LorvotiaLabelPrinting.Container;
using BraroLin.DraleRa.WelvaRia.Model.Documents;
using BraroLin.DraleRa.WelvaRia.Util;
using System;
using System.ComponentModel;
using System.Windows;
using log4net;
using BraroLin.DraleRa.LorvotiaLabelPrinting.View;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel
{
    public class SaveMappingViewModel : DependencyObject, INotifyPropertyChanged
    {
        private readonly ILog _log;
        /// <summary>
        /// The model whose mapping is saved. The caller passes it in, and this class never replaces
        /// it.
        /// </summary>
        private readonly PrintingModel _model;

        private string _mappingName;

        public string MappingName
        {
            get { return _mappingName; }
            set { _mappingName = value;
                OnPropertyChanged("MappingName");
            }
        }

        public DelegateCommand SaveMappingCommand { get; set; }

        public Action<bool> Close
        {
            get => (Action<bool>)GetValue(CloseProperty);

            set => SetValue(CloseProperty, value);
        }
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(Action<bool>), typeof(SaveMappingViewModel), new PropertyMetadata(null, null));

        public event PropertyChangedEventHandler PropertyChanged;

        public SaveMappingViewModel(PrintingModel model)
        {
            _model = model;
            _log = LogManager.GetLogger(this.GetType());
            try
            {
                // If creating the command fails, the error is only logged and SaveMappingCommand
                // stays null.
                this.SaveMappingCommand = new DelegateCommand(this.OnSaveMapping);
            }
            catch (Exception e)
            {
                _log.Error("Произошла ошибка при инициализации импорта", e);
            }
        }

        /// <summary>
        /// The window closes only when SaveMapping succeeds. On failure it stays open, and the error
        /// is logged and shown. MappingName is passed as typed, including null or empty.
        /// </summary>
        private void OnSaveMapping()
        {
            try
            {
                _model.SaveMapping(this.MappingName);
                Close(true);
            }
            catch (Exception e)
            {
                // The failure is written to the console in addition to the log and the message
                // box.
                Console.WriteLine("Ошибка импорта данных");
                _log.Error("Ошибка сохранения сопоставления", e);
                Utils.ShowErrorMessage("Ошибка сохранения сопоставления: " + e.Message, "Ошибка");
            }
        }


        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
