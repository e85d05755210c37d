/*
 * Defines a printable product property row with static builders that turn a Product into property
 * lists, and a report model that bundles Inn, dates and sticker entries. Each builder shown
 * returns a new empty list. GetPropertyDtoListByProduct delegates to the generic builder and turns
 * any exception into null.
 */
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using System.Collections.Generic;

namespace BraroLin.DraleRa.WelvaRia.Model.Print
{
    public class ProductPropertyDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Callers must check for null: null means the builder threw, while an empty list means
        /// there were no properties.
        /// </summary>
        public static List<ProductPropertyDto> GetPropertyDtoListByProduct(Product product)
        {
            try
            {
                return GetProductPropertiesDto(product);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// The shoes, clothes and tires variants take a product, do not read it, and return an
        /// empty list; the wrapper above calls none of them.
        /// </summary>
        public static List<ProductPropertyDto> GetShoesProductPropertiesDto(Product product)
        {
            List<ProductPropertyDto> productPropertyDtosList = new List<ProductPropertyDto>();
            return productPropertyDtosList;
        }
        public static List<ProductPropertyDto> GetClothesProductPropertiesDto(Product product)
        {
            List<ProductPropertyDto> productPropertyDtosList = new List<ProductPropertyDto>();
            return productPropertyDtosList;
        }

        public static List<ProductPropertyDto> GetTiresProductPropertiesDto(Product product)
        {
            List<ProductPropertyDto> productPropertyDtosList = new List<ProductPropertyDto>();
            return productPropertyDtosList;
        }

        public static List<ProductPropertyDto> GetProductPropertiesDto(Product product)
        {
            List<ProductPropertyDto> productPropertyDtosList = new List<ProductPropertyDto>();
            return productPropertyDtosList;
        }
    }

    class MarkingReportModel
    {
        public string Inn { get; set; }
        public string MarkingDate { get; set; }
        public string ExpireDate { get; set; }
        public List<MarkingStickerBase> BaseStickers { get; set; }

        /// <summary>
        /// Leaves every property at its default, so BaseStickers is null rather than an empty list.
        /// </summary>
        public MarkingReportModel(bool isTest = false)
        {
        }

        /// <summary>
        /// Stores the caller's list reference rather than a copy, so later changes to that list
        /// also show up in the report.
        /// </summary>
        public MarkingReportModel(List<MarkingStickerBase> stickers)
        {
            BaseStickers = stickers;
        }


    }
}
