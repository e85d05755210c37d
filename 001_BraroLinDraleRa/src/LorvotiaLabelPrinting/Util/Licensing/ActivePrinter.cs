/*
 * Pairs a printer name with the time it last printed, with no logic of its own.
 */
using System;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Licensing
{
    public class ActivePrinter
    {
        #region Public Properties

        public string PrinterName { get; set; }
        public DateTime LastPrintDateTime { get; set; }

        #endregion Public Properties
    }
}
