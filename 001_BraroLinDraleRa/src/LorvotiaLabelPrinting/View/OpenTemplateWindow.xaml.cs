/*
 * Gives a window for opening a template, backed by an OpenTemplateViewModel that receives the
 * owner window, the report designer and the server information. A grid selection change runs the
 * view model's ChangeTemplateCommand. With the parameterless constructor no view model is
 * attached, so selection changes do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;
using DevExpress.Xpf.Reports.UserDesigner;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class OpenTemplateWindow : Window
    {
        public OpenTemplateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() builds the XAML controls before the DataContext is set. The view
        /// model's Close delegate ignores its result and just closes this window.
        /// </summary>
        public OpenTemplateWindow(Window owner, ReportDesigner designer, NLEServerInfo server) : this()
        {
            DataContext = new OpenTemplateViewModel(owner, designer, server) { Close = result => Close() };
        }

        /// <summary>
        /// A new selection refreshes the preview.
        /// </summary>
        private void TemplateGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as OpenTemplateViewModel)?.ChangeTemplateCommand.Execute(null);
        }
    }
}
