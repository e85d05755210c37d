using System.Windows;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Container;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class SaveMappingWindow : Window
    {
        /// <summary>
        /// The rows are the model's current mapping; the view model saves it under its name.
        /// </summary>
        public SaveMappingWindow(PrintingModel model)
        {
            InitializeComponent();
            mappingGrid.ItemsSource = model.Mapping.DataMappings;
            DataContext = new SaveMappingViewModel(model) { Close = result => Close() };
        }
    }
}
