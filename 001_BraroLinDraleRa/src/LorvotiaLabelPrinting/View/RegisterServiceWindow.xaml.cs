using System.Windows;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class RegisterServiceWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; this window holds no logic of its own.
        /// </summary>
        public RegisterServiceWindow()
        {
            InitializeComponent();
        }
    }
}
