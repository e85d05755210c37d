/*
 * Window whose data context is the view model the caller supplies; the code-behind adds no logic.
 */
using System.Windows;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class NLLicenseWindow : Window
    {
        public NLLicenseWindow(NlLicenseViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
