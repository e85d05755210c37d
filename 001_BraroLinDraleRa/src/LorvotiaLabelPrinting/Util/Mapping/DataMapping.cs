/*
 * Links a source field name to a destination field name under an integer index, and CsvDataMapping
 * keeps these entries.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping
{
    public class DataMapping
    {
        #region Public Properties

        public int Index { get; set; }
        public string SourceField { get; set; }
        public string DestinationField { get; set; }

        #endregion Public Properties
    }
}
