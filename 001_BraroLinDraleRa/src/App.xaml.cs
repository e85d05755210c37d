/*
 * Runs the database update check with the class logger, and only after that call returns creates
 * and shows the designer's main window.
 */
using System.Windows;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;
using BraroLin.DraleRa.WelvaRia.View;
using log4net;

namespace BraroLin.DraleRa.WelvaRia
{
    /// <summary>
    /// Запуск: обновление базы данных, затем главное окно дизайнера.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(App));

        private void OnStartup(object sender, StartupEventArgs e)
        {
            UpdateService.CheckUpdates(_log);
            new MainWindow().Show();
        }
    }
}
