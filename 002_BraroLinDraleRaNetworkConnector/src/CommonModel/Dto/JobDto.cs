/*
 * Holds one scheduled job's fields as plain settable properties and derives read-only display
 * strings from them. The two dates become text, and StatusId drives a status name, an action label
 * and a visibility word.
 */
using System;

namespace BraroLin.DraleRa.NetworkConnector.CommonModel.Dto
{
    public class JobDto
    {
        public string JobId { get; set; }
        public string JobName { get; set; }
        public DateTime LastRunDate { get; set; }
        public DateTime NextStartDate { get; set; }
        public string TaskId { get; set; }
        public int StatusId { get; set; }
        public int TypeId { get; set; }
        public int Repeats { get; set; }
        public int Runs { get; set; }
        public string LastRun
        {
            // Uses the current culture's default date and time pattern, unlike the fixed pattern
            // in TaskDto.StartDateString.
            get
            {
                return LastRunDate.ToString();
            }
        }
        public string StartStop 
        { 
            get {
                // StatusId 0 (pending), 1 (running) and 4 (stopped) each get their own action
                // label; any other code gives an empty string.
                if (StatusId == 0)
                    return "Остановить";
                if (StatusId == 1)
                    return "Перезапустить";
                if (StatusId == 4)
                    return "Запустить";
                return "";
                } 
        }

        public string StartStopVisible
        {
            get
            {
                // Only statuses 0 and 4 yield Visible. Status 1 has a StartStop label but still
                // yields Hidden.
                if (StatusId == 0 || StatusId == 4)
                    return "Visible";
                return "Hidden";
            }
        }
        public string StartDate 
        { 
            get
            {
                return NextStartDate.ToString();
            }          
        }

        public string JobStatusName
        {
            get
            {               
                // Codes 0 to 4 each map to a fixed name; any other value, such as -1 or 5, falls
                // to the default name.
                switch (StatusId)
                {
                    case 0://'pending'
                        return "ожидание";
                    case 1://'running'
                        return "выполняется";
                    case 2://'disabled'
                        return "отключено";
                    case 3://'succeeded'
                        return "выполнено";
                    case 4://'stopped'
                        return "приостановлено";
                    default:
                        return "не определено";
                }
            }
        }
    }
}
