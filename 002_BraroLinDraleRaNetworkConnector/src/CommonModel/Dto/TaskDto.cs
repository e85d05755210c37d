/*
 * Carries one task's fields as settable properties and derives two display strings: the start date
 * in a fixed pattern and a status name from StatusId.
 */
using System;

namespace BraroLin.DraleRa.NetworkConnector.CommonModel.Dto
{
    public class TaskDto
    {
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string PrinterName { get; set; }
        public string TemplateName { get; set; }
        public string TemplateId { get; set; }
        public string ErrorDescr { get; set; }
        public int StatusId { get; set; }
        public int TypeId { get; set; }
        public string StartDateString 
        { 
            get
            {
                // The custom pattern gives a two-digit day and month and a four-digit year joined
                // by literal dots, then 24-hour time with seconds, whatever the culture's own date
                // order.
                return StartDate.ToString("dd.MM.yyyy HH:mm:ss");
            }
        }
        public string TaskStatusName
        {
            get
            {
                // Task codes differ from JobDto's: here 2 is done and 3 is an error, and anything
                // outside 0 to 3 gets the default name.
                switch (StatusId)
                {
                    case 0:
                        return "размещено";
                    case 1:
                        return "выполняется";
                    case 2:
                        return "выполнено";
                    case 3:
                        return "ошибка";
                    default:
                        return "не определено";
                }
            }
        }
    }
}
