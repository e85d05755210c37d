using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// Detailed partner data sits as a JSON string in MainInfo. Inn, Kpp and Name are separate
    /// columns. Address here is plain text, while PartnerDto carries a structured address.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Partners")]
    public class Partner
    {
        #region Properties
        /// <summary>
        /// Уникальный номер партнера
        /// </summary>
        [Key]
        public string PartnerId { get; set; }

        //Инн
        public string Inn { get; set; }

        //Кпп
        public string Kpp { get; set; }

        //Название
        public string Name { get; set; }

        // Основная информация, которая содержфит в себе: класс DataXmlPartner
        // Класс сложный, поэтому пошли по пути хранения его в Json Приче в исходном виде для совместимости с XML, потом будем рефакторить при разработке ЮНИТИ
        public string MainInfo { get; set; }


        //Были обязательны в предыдущей версии
        public int? PartnerTypeId { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string FullAddress { get; set; }

        public string Address { get; set; }


        #endregion

        #region Optional Properties
        // Не обязательные параметры - для ЮНИТИ прописал, нужны или нет наверняка можно будет выяснить при создании функционала ЮНИТИ
        public string EdoId { get; set; }

        public string SecondName { get; set; }

        public string SurName { get; set; }

        /// <summary>
        /// Unlike PartnerTypeId this is not nullable, so a row without a value reads back as 0.
        /// </summary>
        public int TypeId { get; set; }
        #endregion 
    }
}
