/*
 * Window bound to a new SettingsViewModel whose Close callback closes this window and ignores the
 * result it receives.
 */
using System.Windows;
using BraroLin.DraleRa.WelvaRia.ViewModel;

namespace BraroLin.DraleRa.WelvaRia.View
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            DataContext = new SettingsViewModel { Close = result => Close() };
        }
    }
}
