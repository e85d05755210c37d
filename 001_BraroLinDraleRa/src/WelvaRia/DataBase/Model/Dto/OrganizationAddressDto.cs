using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto
{
    public class OrganizationAddressDto
    {
        #region Properties

        /// <summary>
        /// Полный адрес - экстент свойство
        /// </summary>
        public string FullAddress
        {
            get
            {
                // Building and Settlement are left out. Null parts, and the region's name when no
                // region is set, concatenate as empty, so separators remain; with Index "123456",
                // region Name "R" and the rest null the result is "123456, R,  , , ,  ,  ".
                return Index + ", " + OrganizationRegion?.Name + ",  " + District + ", " + Town + ", " + Street + ",  " +
                       House + ",  " + Appartment;
            }
            // Assigning has no effect; the text is always rebuilt from the parts.
            set { return; }
        }

        /// <summary>
        /// Здание
        /// </summary>
        public string House { get; set; }

        /// <summary>
        /// Индекс
        /// </summary>
        public string Index { get; set; }

        /// <summary>
        /// Улица
        /// </summary>
        public string Street { get; set; }

        /// <summary>
        /// Квартира
        /// </summary>
        public string Appartment { get; set; }

        /// <summary>
        /// Регион
        /// </summary>
        public Region OrganizationRegion { get; set; }

        /// <summary>
        /// Округ
        /// </summary>
        public string District { get; set; }

        /// <summary>
        /// Помещение
        /// </summary>
        public string Building { get; set; }

        /// <summary>
        /// Город
        /// </summary>
        public string Town { get; set; }

        /// <summary>
        /// Поселение
        /// </summary>
        public string Settlement { get; set; }

        #endregion
    }
}
