/*
 * Describes a licence for one device: printer count, a constructor flag, its validity period and a
 * demo flag.
 */
using System;

namespace BraroLin.DraleRa.NetworkConnector.CommonModel
{
    public class License
    {
        
        public string DeviceId { get; set; }
        public int PrintersQuantity { get; set; }
        public bool IsEnableConstructor { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public bool IsDemo { get; set; }
    }
}
