/*
 * Holds a marking code read from the first Excel column and, when it parses as GS1, splits it into
 * GTIN, barcode and serial number.
 */
using Ganss.Excel;
using BraroLin.DraleRa.NetworkConnector.Util;

namespace BraroLin.DraleRa.WelvaRia.Model.Entities
{
    internal class MarkingCode
    {
        private string _code;

        [Column(1)]
        public string Code
        {
            get => _code;
            private set
            {
                _code = value;

                // If parsing fails, Code still keeps the raw text while Gtin, Barcode and
                // SerialNumber keep their previous values, which are null on a new object.
                if (GS1.TryParse(_code, out GS1 gs1))
                {
                    Gtin = gs1[AI.Gtin];
                    // Leading zeros are dropped, so a GTIN of 04601234567890 gives the barcode
                    // 4601234567890.
                    Barcode = Gtin?.TrimStart('0');
                    SerialNumber = gs1[AI.SerialNumber];
                }
            }
        }

        public string Barcode { get; private set; }
        public string Gtin { get; private set; }
        public string SerialNumber { get; private set; }

        public MarkingCode()
        {

        }

        public MarkingCode(string code)
        {
            Code = code;
        }
    }
}
