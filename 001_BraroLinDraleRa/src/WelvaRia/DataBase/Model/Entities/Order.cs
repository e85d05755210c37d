using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// The full order is kept as JSON in OrderInfo. OrderStatus holds the state as plain text.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Orders")]
    public class Order
    {
        #region Properties

        /// <summary>
        /// Уникальный номер заявки на код маркировке
        /// </summary>
        [Key]
        public string OrderId { get; set; }
        
        /// <summary>
        /// Время создания заявки
        /// </summary>
        public string CreatedTimestamp { get; set; }

        /// <summary>
        /// Тип продукции
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// Id поставщика услуг
        /// 0 - КРИПТО-ПРО
        /// 1 - ЮНИТИ
        /// 2 - ЭПС
        /// </summary>
        public string ServiceProviderId { get; set; }

        /// <summary>
        /// Полная информация о заказе - хранится в виде Json
        /// </summary>
        public string OrderInfo { get; set; }

        /// <summary>
        /// Статус заказа
        /// CREATED – заказ на эмиссию кодов создан
        /// WAIT_FOR_COMMIT – эмиссия кодов осуществляется, производится генерация КМ
        /// READY – эмиссия кодов завершена, доступно получение кодов
        /// APPROVED – заказ на коды одобрен администратором
        /// DECLINED – заказ на КМ отклонен администратором
        /// CLOSE – заказ закрыт
        /// </summary>
        public string OrderStatus { get; set; }

        /// <summary>
        /// Статус заказа в текстовом виде
        /// </summary>
        [NotMapped]
        public virtual string StatusName
        {
            get
            {
                // An order with no status yet gets the fallback. Matching is exact and
                // case-sensitive. Only the seven texts below are recognised, and anything else
                // gets the fallback.
                if (OrderStatus == null) return "Статус не определен";
                if (OrderStatus.Equals("READY")) return "Активен";
                if (OrderStatus.Equals("CREATED")) return "Создан";
                if (OrderStatus.Equals("PENDING")) return "Ожидает активации";
                if (OrderStatus.Equals("DECLINED")) return "Отклонен";
                if (OrderStatus.Equals("APPROVED")) return "Одобрен";
                if (OrderStatus.Equals("EXPIRED")) return "Просрочен";
                if (OrderStatus.Equals("CLOSED")) return "Закрыт";
                return "Статус не определен";
             
            }
            // Assigning has no effect; the text always follows OrderStatus.
            set { return; }

        }
        #endregion
    }
}
