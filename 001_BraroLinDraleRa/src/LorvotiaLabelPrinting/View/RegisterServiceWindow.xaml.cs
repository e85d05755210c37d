/*
 * Gives a window that registers a service, with a RegisterServiceViewModel built around the given
 * ApiProcessor as its data context.
 */
using System.Windows;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;
using BraroLin.DraleRa.NetworkConnector;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class RegisterServiceWindow : Window
    {
        public RegisterServiceWindow()
        {
            InitializeComponent();
        }

        public RegisterServiceWindow(ApiProcessor apiProcessor) : this()
        {
            // The view model ends the dialog through Close, which ignores the result passed to it.
            DataContext = new RegisterServiceViewModel(apiProcessor) { Close = result => Close() };
        }
    }
}
