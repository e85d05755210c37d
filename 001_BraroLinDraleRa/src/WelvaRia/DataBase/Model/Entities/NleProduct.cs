using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// Класс продукции лицензиата(ФИС-ЕГАИС - выгружаем продукцию из него)
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("NleProducts")]
    public class NleProduct
    {
        #region Properties

        /// <summary>
        /// Id продукции
        /// </summary>
        [Key]
        public string Id { get; set; }

        /// <summary>
        /// Имя формата
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Shortname - из документации не совсем понятно, но по примеру из нле_провайдера, пусть тоже будет
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Публичный ключ
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// "Число для работы - формируется на ФИС-ЕГАИС" - 02, 03, 04, 05, 08 и тд
        /// </summary>
        public int ProductNum { get; set; }

        #endregion
    }
}
