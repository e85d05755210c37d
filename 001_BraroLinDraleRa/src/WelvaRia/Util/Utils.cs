using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace BraroLin.DraleRa.WelvaRia.Util
{
    /// <summary>
    /// Сообщения пользователю и поиск файлов
    /// </summary>
    public static class Utils
    {
        public static void ShowInfoMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowErrorMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Файлы каталога, подходящие под маску; для отсутствующего каталога - пустой список.
        /// </summary>
        public static IEnumerable<string> ScanDirectory(string path, string mask)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return new List<string>();
            return Directory.GetFiles(path, mask);
        }
    }
}
