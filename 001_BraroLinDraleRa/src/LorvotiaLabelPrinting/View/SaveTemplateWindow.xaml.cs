/*
 * Gives a window for saving the designer's template, driven by a SaveTemplateViewModel that can
 * close the window.
 */
using System.Windows;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel;
using DevExpress.Xpf.Reports.UserDesigner;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class SaveTemplateWindow : Window
    {   
        public SaveTemplateWindow()
        {
            InitializeComponent();
        }    

        /// <summary>
        /// The XAML loads through this() first; the view model receives the owner and designer,
        /// plus a Close callback that ignores its result.
        /// </summary>
        public SaveTemplateWindow(Window owner, ReportDesigner designer) : this()
        {
            DataContext = new SaveTemplateViewModel(owner, designer) { Close = result => Close() };
        }
    }
}
