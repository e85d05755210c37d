/*
 * Groups what is known about one host: its name, plain printer names, service printers with a
 * licence flag, templates, tasks, jobs and a device id.
 */
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using BraroLin.DraleRa.NetworkConnector.NLEModel.Dto;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.NetworkConnector.CommonModel
{
    public class HostInfo
    {
        public string HostName { get; set; }
        public string[] Printers { get; set; }
        public PrinterDto[] ServicePrinters { get; set; }
        /// <summary>
        /// ObservableCollection raises change notifications on add and remove, unlike the arrays
        /// above.
        /// </summary>
        public ObservableCollection<TemplateDto> Templates { get; set; }
        public ObservableCollection<TaskDto> Tasks { get; set; }
        public ObservableCollection<JobDto> Jobs { get; set; }
        public string DeviceId { get; set; }
                
    }
}
