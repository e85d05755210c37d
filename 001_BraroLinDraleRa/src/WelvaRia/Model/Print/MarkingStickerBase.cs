/*
 * Base data for a marking sticker: a GTIN with a barcode derived from it, a product name, a
 * multiplier and numbered generic string, integer, double and date fields. The logger is created
 * for the concrete runtime type in the constructor. Derived classes reach it and the remains flag
 * through private protected access.
 */
using log4net;
using BraroLin.DraleRa.WelvaRia.Util;
using System;

namespace BraroLin.DraleRa.WelvaRia.Model.Print
{
    public class MarkingStickerBase
    {
        private protected ILog _log;

        /// <summary>
        /// False unless a derived class changes it.
        /// </summary>
        private protected bool _markNomenclatureAsRemains = false;

        public string Gtin { get; set; }

        /// <summary>
        /// GS1 EAN-13 без префикса
        /// </summary>
        public string Barcode
        {
            // A 14-character GTIN that starts with "0" loses that zero, e.g. "01234567890128"
            // gives "1234567890128". Anything else, including null, empty, other lengths or
            // another first character, is logged as a warning and returned unchanged.
            get
            {
                if (!string.IsNullOrEmpty(Gtin) && Gtin.Length == 14 && Gtin.StartsWith("0"))
                {
                    return Gtin.Substring(1);
                }
                _log.Warn($"Не удалось преобразовать Gtin {Gtin} в EAN-13");
                return Gtin;
            }
        }
      
        public string StringField1 { get; set; }
        public string StringField2 { get; set; }
        public string StringField3 { get; set; }
        public string StringField4 { get; set; }
        public string StringField5 { get; set; }
        public string  StringField6 { get; set; }

        public int IntegerField1 { get; set; }
        public int IntegerField2 { get; set; }
        public int IntegerField3 { get; set; }
        public int IntegerField4 { get; set; }

        public double DoubleField1 { get; set; }
        public double DoubleField2 { get; set; }
        public double DoubleField3 { get; set; }
        public double DoubleField4 { get; set; }

        public string ProductName { get; set; }

        public DateTime DateField1 { get; set; }
        public DateTime DateField2 { get; set; }
        public DateTime DateField3 { get; set; }
        public DateTime DateField4 { get; set; }
        public DateTime DateTimeField1 { get; set; }
        public DateTime DateTimeField2 { get; set; }

        public int Multiplier { get; set; }


        public MarkingStickerBase()
        {
            _log = LogManager.GetLogger(GetType());
        }
    }
}
