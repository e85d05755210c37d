/*
 * Window whose data context is an ExportViewModel built over the shared model, with 0 as its
 * second argument.
 */
using System.Windows;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.ViewModel;

namespace BraroLin.DraleRa.WelvaRia.View
{
    public partial class ExportWindow : Window
    {
        public ExportWindow(CommonModel model)
        {
            InitializeComponent();
            DataContext = new ExportViewModel(model, 0);
        }
    }
}
