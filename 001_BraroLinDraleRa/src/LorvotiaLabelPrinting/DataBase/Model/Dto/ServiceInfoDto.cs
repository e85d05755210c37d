/*
 * Holds the state shown for one connected service: its address, port, status, version and license
 * text. It also holds the printers, templates, tasks and jobs the service exposes, as observable
 * collections for binding, and the item currently selected in each list. FullAddress derives a
 * display form of Address.
 */
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using BraroLin.DraleRa.NetworkConnector.NLEModel.Dto;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Dto
{

    public class ServiceInfoDto
    {
        public string Address { get; set; }
        public string Port { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string LicenseInfo { get; set; }
        public ObservableCollection<string> Printers { get; set; }
        public ObservableCollection<TemplateDto> Templates { get; set; }
        public ObservableCollection<TaskDto> Tasks { get;set; }
        public ObservableCollection<JobDto> Jobs { get; set; }

        public TemplateDto SelectedTemplate { get; set; }
        public TaskDto SelectedTask { get; set; }
        public JobDto SelectedJob { get; set; }
        public PrinterDto SelectedPrinter { get; set; }
        public string DeviceId { get; set; }

        public ObservableCollection<PrinterDto> ServicePrinters { get; set; }

        public string FullAddress
        {
            get
            {
                try
                {

                    if (Address != null)
                    {
                        return Address.Replace("https://", "");
                    }
                    return "";
                }
                catch {
                    return "";
                }
             
            }
            // Assigned values are discarded; the getter always derives the value from Address.
            set {}
        }
        
    }
}
