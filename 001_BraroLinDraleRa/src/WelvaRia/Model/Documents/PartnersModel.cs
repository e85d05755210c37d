/*
 * Groups the bindable state of a partner document: regions and the selected one, a draft new
 * partner, the partner list and its selection, plus Mode and IsIp.
 */
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.WelvaRia.Model.Documents
{
    public class PartnersModel
    {
        /// <summary>
        /// Adding or removing items notifies observers, but assigning a new collection raises no
        /// notification because the setters are plain.
        /// </summary>
        public ObservableCollection<Region> Regions { get; set; }
        public Region SelectedRegion { get; set; }
        public PartnerDto NewPartner { get; set; }
        public ObservableCollection<PartnerDto> Partners { get; set; }
        public PartnerDto SelectedPartner { get; set; }
        public string Mode { get; set; }
        public bool IsIp { get; set; }
    }
}
