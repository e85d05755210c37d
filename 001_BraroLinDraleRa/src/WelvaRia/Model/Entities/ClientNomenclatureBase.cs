/*
 * Maps one client product row from both CSV files (CsvHelper Name) and Excel sheets (Ganss.Excel
 * Column) by the same header text: GTIN, product name and country.
 */
using CsvHelper.Configuration.Attributes;
using Ganss.Excel;

namespace BraroLin.DraleRa.WelvaRia.Model.Entities
{
    class ClientNomenclatureBase
    {
        [Name("GTIN")]
        [Column("GTIN")]
        public string Gtin { get; set; }

        [Name("Наименование товара")]
        [Column("Наименование товара")]
        public string ProductName { get; set; }

        [Name("Страна")]
        [Column("Страна")]
        public string ManufacturerCountry { get; set; }
    }
}
