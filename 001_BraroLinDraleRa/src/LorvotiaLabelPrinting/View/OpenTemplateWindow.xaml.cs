using System.Windows;
using System.Windows.Controls;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class OpenTemplateWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; both grids are filled from outside.
        /// </summary>
        public OpenTemplateWindow()
        {
            InitializeComponent();
        }
    }
}
