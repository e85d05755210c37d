using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// Модель данных одного кода маркировке
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Codes")]
    public class Code
    {
        #region Properties

        /// <summary>
        /// Уникальный номер кода маркировке
        /// </summary>
        [Key]
        public string MarkingCodeId { get; set; }

        /// <summary>
        /// Сам код маркировке
        /// </summary>
        public string MarkingCode { get; set; }

        /// <summary>
        /// Id заказа
        /// </summary>
        public string OrderId { get; set; }


        /// <summary>
        /// Id ГТИН
        /// </summary>
        public string Gtin { get; set; }

        /// <summary>
        /// Id отчета нанесения
        /// </summary>
        public string PrintReportId { get; set; }

        /// <summary>
        /// Id отчета отбраковки
        /// </summary>
        public string DropoutReportId { get; set; }

        /// <summary>
        /// Id отчета агрегации
        /// </summary>
        public string AggregationReportId { get; set; }

        /// <summary>
        /// Id отчета ввода в оборот
        /// </summary>
        public string PutReportId { get; set; }

        /// <summary>
        /// Id родительского кода
        /// </summary>
        public string ParentMarkingCodeId { get; set; }

        /// <summary>
        /// Идентификатор смены
        /// </summary>
        public string ShiftNumber { get; set; }

        /// <summary>
        /// Номер КМ в смене
        /// </summary>
        public int? CodeNumberInShift { get; set; }

        /// <summary>
        /// Вес по шаблону
        /// </summary>
        public double? Weight { get; set; }

        /// <summary>
        /// Связный класс данных о продукции
        /// </summary>
        [NotMapped]
        public virtual Product ProductInfo
        {
            // Looked up on every read rather than stored, since the property is not mapped. The
            // out value of the lookup is discarded, so callers see only the returned product.
            get { return ProductsService.GetProductByGtin(this.Gtin, out _); }
            // Assigning has no effect; the product always follows Gtin.
            set { return; }
        }

        /// <summary>
        /// Id статуса КМ
        /// 0 - Codes.CODE_STATUS_CREATED
        /// 1 - Codes.CODE_STATUS_PRINTED
        /// 2 - Codes.CODE_STATUS_VALIDATED
        /// 3 - Codes.CODE_STATUS_PRINTED_REPORT_SENDED
        /// 4 - Codes.CODE_STATUS_PUT_REPORT_SENDED
        /// 5 - Codes.CODE_STATUS_PUT_INTO_SERVICE
        /// 6 - Codes.CODE_STATUS_PRINTED_REPORT_APPROVED
        /// 7 - Codes.CODE_STATUS_PRINTED_REPORT_ERROR
        /// 8 - Codes.CODE_STATUS_PUT_REPORT_ERROR
        /// 9 - Codes.CODE_STATUS_DROPOUT_REPORT_SENDED
        /// 10 - Codes.CODE_STATUS_DROPOUT_INTO_SERVICE
        /// 11 - Codes.CODE_STATUS_DROPOUT_REPORT_ERROR
        /// 12 - Codes.CODE_STATUS_AGGREGATION_REPORT_SENDED
        /// 13 - Codes.CODE_STATUS_AGGREGATION_REPORT_APPROVED
        /// 14 - Codes.CODE_STATUS_AGGREGATION_REPORT_ERROR
        /// 
        /// 21 - Codes.CODE_STATUS_PARTNER_SENDED
        /// 22 - Codes.CODE_STATUS_PARTNER_ACCEPTED
        /// </summary>
        public int? StatusId { get; set; }

        /// <summary>
        /// Id типа кода - самостоятельный или агрегированный
        /// 0 - Codes.CODE_ALONE
        /// 1 - Codes.CODE_AGGREGATED
        /// </summary>
        public int? TypeId { get; set; }

        /// <summary>
        /// Статус кода маркировке в текстовом представлении
        /// </summary>
        [NotMapped]
        public virtual string StatusName
        {
            get
            {
                // A null StatusId skips the switch and gets the fallback text.
                if (StatusId.HasValue)
                {
                    // Values 15 to 20 and any other unlisted number fall through to the fallback
                    // text. 21 and 22 are partner states known only to this class, not to CodeTmp.
                    switch (StatusId.GetValueOrDefault())
                    {
                        // Some texts end with a trailing space, so compare them exactly as written
                        // or trim both sides.
                        case 0: return "код доступен ";
                        case 1: return "код нанесен ";
                        case 2: return "код прошел валидацию ";
                        case 3: return "отчет о нанесении отправлен в суз";
                        case 4: return "отправлен отчет о вводе в оборот";
                        case 5: return "товар введен в оборот ";
                        case 6: return "принят отчет о нанесении ";
                        case 7: return "ошибка отчета о нанесении";
                        case 8: return "ошибка отчета о вводе в оборот";
                        case 9: return "отправлен отчет об отбраковке";
                        case 10: return "товар выведен из оборота";
                        case 11: return "ошибка отчета об отбраковке";
                        case 12: return "отправлен отчет об агрегации";
                        case 13: return "отчет об агрегации принят";
                        case 14: return "ошибка отчета об агрегации";
                        case 21: return "код отправлен контрагенту";
                        case 22: return "код принят контрагентом";
                    }
                }
                return "неопределенный статус";
            }
            // Assigning has no effect; the text always follows StatusId.
            set { return; }

        }

        /// <summary>
        /// Наименование продукции кода маркировке
        /// </summary>
        [NotMapped]
        public virtual string ProductName
        {
            get
            {
                // Each read runs a fresh lookup by Gtin. If that lookup returns null, reading Name
                // throws NullReferenceException.
                return ProductInfo.Name;
            }
            set {return;}
        }

        /// <summary>
        /// Время печатания. Является временем, в которое был привязан код к нашему производственному коду
        /// </summary>
        public string PrintedTimestamp { get; set; }

        #endregion

        #region Optional Properties

        

        /// <summary>
        /// Id информации о кодах выгрузки эмиссии, данное поле не обязательно для заполнения
        /// </summary>
        public string UpdId { get; set; }

        #endregion

    }
}
