/*
 * Loads its XAML layout and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class LoadTemplateWindow : Window
    {
        public LoadTemplateWindow()
        {
            InitializeComponent();
        }
    }
}
