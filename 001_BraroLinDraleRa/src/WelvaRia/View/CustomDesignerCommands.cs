/*
 * Extends the report designer's commands so that, after the page setup dialog closes, the user is
 * told how to set a custom label's height; saving as defers unchanged to the base.
 */
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Reports.UserDesigner;
using System.Windows;

namespace BraroLin.DraleRa.WelvaRia.View
{
    /// <summary>
    /// Команды рибона и групп
    /// </summary>
    public class CustomDesignerCommands : ReportDesignerCommands {

        protected override void SaveDocumentAs()
        {
            base.SaveDocumentAs();
        }

        protected override void RunPageSetup()
        {
            base.RunPageSetup();
            // Shown after the base dialog returns, whether or not page settings were changed.
            MessageBox.Show("Высоту пользовательской этикетки задайте в окне «Свойства» в правой нижней части экрана( в десятых долях миллиметра ) или потяните за нижнюю кромку этикетки, ориентируясь по шкале линейки.",
                        "Высота этикетки");
        }
    }
}
