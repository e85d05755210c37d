using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// Codes refer to a product by this Gtin, and it is the primary key.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Products")]
    public class Product
    {
        [Key]
        public string Gtin { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Уровни иерархии маркировки - например может быть GROUP_1, GROUP2  JBH
        /// </summary>
        public string Level { get; set; }

        public string TradeGtin { get; set; }

        /// <summary>
        /// Not nullable, so a product without a value reads as 0.
        /// </summary>
        public int Multiplier { get; set; }

        /// <summary>
        /// В этом классе лежат такие данные: 
        ///Gtin (string) – код продукции 
        ///Name (string) – название продукции 
        ///ProducerName (string) – Имя  производителя 
        ///ProducerInn (string) – ИНН производителя 
        ///ProducerKpp (string) – КПП производителя 
        ///IsFurFromRussia (boolean) – признак, что мех российского происхождения 
        ///PackKind (int) – идентификатор типа упаковки(0 - Индивидуальная, 1 - Групповая, 2 - Транспортная) 
        ///Ndss (String[]) – Массив ставок НДС, разрешенных для продукции.
        /// Бывают такие: NO_NDS, NDS_EXEMPT, NDS_ZERO, NDS_7_110, NDS_10_110, NDS_18_118, RETAIL_VAT_18, RETAIL_VAT_20 
        /// </summary>
        public string ProductInfo { get; set; }

        /// <summary>
        /// ГИС сообщение, пришедшее на запрос о конкретной продукции.
        /// </summary>

        public string ProductKmtResult { get; set; }

   

        #region Additional

        /// <summary>
        /// Not copied into ProductDto, so it is lost on that conversion.
        /// </summary>
        public int ProductCategoryId { get; set; }

        #endregion
    }
}
