using System.Diagnostics;
using System.Windows;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();  
        }

        /// <summary>
        /// Starts the system handler for the link's URI, so the page opens in the default browser
        /// instead of inside the window; Handled stops further routing.
        /// </summary>
        private void HandleRequestNavigate(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(hl.NavigateUri.ToString()));
            e.Handled = true;
        }

        /// <summary>
        /// Same as above for the second link, hl2.
        /// </summary>
        private void HandleRequestNavigate2(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(hl2.NavigateUri.ToString()));
            e.Handled = true;
        }
    }
}
