/*
 * Shows an About window whose two hyperlinks open their target addresses through the operating
 * system instead of navigating inside the window.
 */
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

        private void HandleSiteRequestNavigate(object sender, RoutedEventArgs e)
        {
            // The link's address goes to Process.Start, which leaves opening it to the system;
            // marking the event handled stops it from routing further.
            Process.Start(new ProcessStartInfo(siteLink.NavigateUri.ToString()));
            e.Handled = true;
        }

        /// <summary>
        /// Same as above for the support link.
        /// </summary>
        private void HandleSupportRequestNavigate(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(supportLink.NavigateUri.ToString()));
            e.Handled = true;
        }
    }
}
