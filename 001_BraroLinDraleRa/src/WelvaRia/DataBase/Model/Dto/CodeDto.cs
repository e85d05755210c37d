using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using System.Collections.Generic;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto
{
    /// <summary>
    /// A flat copy of Code without the computed members. Holding one never triggers a product
    /// lookup.
    /// </summary>
    public class CodeDto
    {
        #region Properties


        /// <summary>
        /// Уникальный номер кода маркировке
        /// </summary>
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
        /// Id экспортируемого файла усд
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
        /// Вес по шаблону
        /// </summary>
        public double? Weight { get; set; }

        /// <summary>
        /// Время печатания. Является временем, в которое был привязан код к нашему производственному коду
        /// </summary>
        public string PrintedTimestamp { get; set; }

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
        /// Преобразование из модели в дто
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static CodeDto FromModel(Code code)
        {
           
                // Null in gives null out.
                if (code == null) return null;
                // Any exception while copying also yields null, so callers cannot tell a failed
                // copy from a null input.
                try
                {
                    return new CodeDto
                    {
                        Gtin = code.Gtin,
                        MarkingCode = code.MarkingCode,
                        MarkingCodeId = code.MarkingCodeId,
                        ParentMarkingCodeId = code.ParentMarkingCodeId,
                        StatusId = code.StatusId,
                        TypeId = code.TypeId,
                        DropoutReportId = code.DropoutReportId,
                        PutReportId = code.PutReportId,
                        UpdId = code.UpdId,
                        AggregationReportId = code.AggregationReportId,
                        OrderId = code.OrderId,
                        PrintedTimestamp = code.PrintedTimestamp,
                        PrintReportId = code.PrintReportId,
                        ShiftNumber = code.ShiftNumber,
                        CodeNumberInShift = code.CodeNumberInShift,
                        Weight = code.Weight

                    };
                }
                catch
                {
                    return null;
                }
        }
      
        /// <summary>
        /// One entry per input, in order, including nulls for null codes. A null list throws at the
        /// foreach.
        /// </summary>
        public static List<CodeDto> FromModelList(List<Code> codeList)
        {
            var res = new List<CodeDto>();
            foreach (var code in codeList)
            {
              res.Add(FromModel(code));   
            }
            return res;
        }

        /// <summary>
        /// Конвертация обратно в модель
        /// </summary>
        /// <param name="codeDtoList"></param>
        /// <returns></returns>
        public static List<Code> ToModelList(List<CodeDto> codeDtoList)
        {
            var res = new List<Code>();
            foreach (var codeDto in codeDtoList)
            {
                // Every field of the DTO comes back on the returned Code.
                res.Add(new Code()
                {
                    Gtin = codeDto.Gtin,
                    MarkingCode = codeDto.MarkingCode,
                    MarkingCodeId = codeDto.MarkingCodeId,
                    ParentMarkingCodeId = codeDto.ParentMarkingCodeId,
                    StatusId = codeDto.StatusId,
                    TypeId = codeDto.TypeId,
                    OrderId = codeDto.OrderId,
                    PrintReportId = codeDto.PrintReportId,
                    DropoutReportId = codeDto.DropoutReportId,
                    AggregationReportId = codeDto.AggregationReportId,
                    PutReportId = codeDto.PutReportId,
                    UpdId = codeDto.UpdId,
                    ShiftNumber = codeDto.ShiftNumber,
                    CodeNumberInShift = codeDto.CodeNumberInShift,
                    PrintedTimestamp = codeDto.PrintedTimestamp,
                    Weight = codeDto.Weight
                });
            }
            return res;
        }
        #endregion
    }
}
