using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// Holds the same code data as Codes but in its own table. It has no Weight column, and
    /// StatusName knows only 0 to 14.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Codestmp")]
    public class CodeTmp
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
        /// Id экспортируемого файла УПД выгрузки эмиссии - не обязательный параметр
        /// </summary>
        public string UpdId { get; set; }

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
        /// Время печатания. Является временем, в которое был привязан код к нашему производственному коду
        /// </summary>
        public string PrintedTimestamp { get; set; }

        /// <summary>
        /// Связный класс данных о продукции
        /// </summary>
        [NotMapped]
        public virtual Product ProductInfo
        {
            // Not stored; each read looks the product up again by Gtin and drops the out value.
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
                // A null StatusId goes straight to the fallback text.
                if (StatusId.HasValue)
                {
                    // 21 and 22, which Code shows as partner states, land on the fallback here.
                    switch (StatusId.GetValueOrDefault())
                    {
                        // Trailing spaces in some texts are kept as written.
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
                // Triggers a lookup by Gtin on every read. If the lookup returns null, this throws
                // NullReferenceException.
                return ProductInfo.Name;
            }
            set { return; }
        }

        #endregion
    }
}
