/*
 * Pairs a command string with a value string, with no logic of its own.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Model
{
    public class NleRule
    {
        #region Public Properties

        public string Command { get; set; }

        public string Value { get; set; }

        #endregion Public Properties
    }
}
