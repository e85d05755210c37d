using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto
{
    /// <summary>
    /// IsVetis and IsWater have no counterpart on Product, so FromModel leaves them false.
    /// </summary>
    public class ProductDto
    {
        public string Gtin { get; set; }

        public string TradeGtin { get; set; }

        public string Name { get; set; }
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

        public bool IsVetis { get; set; }

        public bool IsWater { get; set; }

        public int Multiplier { get; set; }
        /// <summary>
        /// Оставлена в связи с тем, что сущестувует механизм в догрузке - так как в ЮНИТИ опыта работы с ГИСМТ мало, 112 поле для работы с ГИС - отдельное
        /// </summary>
        public string ProductKmtResult { get; set; }

        /// <summary>
        /// Built on every read, for example Gtin "123" and Name "Milk" give "123: Milk". Assigning
        /// has no effect.
        /// </summary>
        public string DisplayName { get { return Gtin + ": " + Name; } set { return; } }

        #region Ext

        /// <summary>
        /// Кастуем без фабрики
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static ProductDto FromModel(Product product)
        {
           
               // Null in gives null out.
               if (product == null) return null;
                // Any exception while copying also yields null, the same as a null product.
                try
                {
                    // Level and ProductCategoryId are not copied.
                    return new ProductDto
                    {
                        Gtin = product.Gtin,
                        Name = product.Name,
                        ProductInfo = product.ProductInfo,
                        TradeGtin = product.TradeGtin,
                        Multiplier = product.Multiplier,
                        ProductKmtResult = product.ProductKmtResult
                    };
                }
                catch
                {
                    return null;
                }
            
            
        }

        /// <summary>
        /// Список
        /// </summary>
        /// <param name="productList"></param>
        /// <returns></returns>
        public static List<ProductDto> FromModelList(List<Product> productList)
        {
            var res = new List<ProductDto>();
            // One entry per input, in order, nulls included. A null list throws.
            foreach (var product in productList)
            {
                res.Add(FromModel(product));   
            }
            return res;
        }

        #endregion
    }
}
