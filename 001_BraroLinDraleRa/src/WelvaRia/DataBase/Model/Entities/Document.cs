using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// The full document is kept as a JSON string in DocumentInfo. Status and type are plain ints
    /// turned into text below.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Documents")]
    public class Document
    {
        #region Properties

        /// <summary>
        /// Уникальный номер документа
        /// </summary>
        [Key]
        public string DocumentId { get; set; }

        /// <summary>
        /// Время создания заявки
        /// </summary>
        public string CreatedTimestamp { get; set; }

        /// <summary>
        /// Тип продукции
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// Тип документа - отчет о нанесении, отчет о внесении в оборот и прочее
        /// </summary>
        public int DocumentTypeId { get; set; }

        /// <summary>
        /// Полная информация о документе - хранится в виде Json
        /// </summary>
        public string DocumentInfo { get; set; }
         
        /// <summary>
        /// Статус документа
        /// 1 - отправлен
        /// 2 - принят
        /// 3 - отклонен
        /// 4 - закрыт
        /// </summary>
        public int DocumentStatus { get; set; }



        /// <summary>
        /// Статус документа в текстовом виде
        /// </summary>

        [NotMapped]
        public virtual string StatusName
        {
            get
            {
               // 0 is the default for a new int, so an unset status reads as undefined, as does
               // anything above 4.
               switch (DocumentStatus)
               {
                   case 1:
                       return "ОТПРАВЛЕН";
                   case 2:
                       return "ПРИНЯТ";
                   case 3:
                       return "ОТКЛОНЕН";
                   case 4:
                       return "ЗАКРЫТ";
               }
               return "НЕОПРЕДЕЛЕННЫЙ СТАТУС";
            }
            // Assigning has no effect; the text always follows DocumentStatus.
            set { return; }

        }

        /// <summary>
        /// Тип документа в текстовом виде
        /// </summary>
        [NotMapped]
        public virtual string DocumentTypeName
        {
            get
            {
                // Type 0 means an emission order, so a Document whose type was never set reads as
                // an order, not as undefined.
                switch (DocumentTypeId)
                {

                    case 0:
                        return "Заказ на эмиссию КМ";
                    case 1:
                        return "Отчет о нанесении";
                    case 2:
                        return "Отчет об агрегации";
                    case 3:
                        return "Отчет об отбраковке";
                    case 4:
                        return "Отчет о вводе в оборот";
                    case 5:
                        return "УПД";


                }
                return "неопределенный статус";
            }
            set { return; }

        }

        #endregion
    }
}
