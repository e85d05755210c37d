/*
 * Window whose data context is an ImportViewModel built over the shared model, with 0 as its
 * second argument.
 */
using System.Windows;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.ViewModel;

namespace BraroLin.DraleRa.WelvaRia.View
{
    public partial class ImportWindow : Window
    {
        public ImportWindow(CommonModel model)
        {
            InitializeComponent();
            DataContext = new ImportViewModel(model, 0);
        }
    }
}
