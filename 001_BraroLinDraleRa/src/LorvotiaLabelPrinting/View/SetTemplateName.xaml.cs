/*
 * Gives a dialog showing an old template name and collecting a new one from two text boxes, with
 * the result reported through DialogResult.
 */
using System.Windows;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.View
{
    public partial class SetTemplateName : Window
    {
        public SetTemplateName()
        {
            InitializeComponent();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes a window opened with ShowDialog and makes that
            // call return true.
            DialogResult = true;
        }

        /// <summary>
        /// Read-only; returns the current text box contents, which are not trimmed or checked.
        /// </summary>
        public string TemplateName
        {
            get
            {
                return templateNameBox.Text;            
            }
            
        }
        public string OldTemplateName
        {
            get
            {
                return oldTemplateNameBox.Text;

            }
            set
            {
                oldTemplateNameBox.Text = value;
            }

        }
    }
}
