/*
 * Describes a selectable scale or sensor type and supplies a fixed list of three entries, ids 1, 3
 * and 4. Two have device type 1 and one has device type 2. Each call builds a new collection, so a
 * caller can change its copy without affecting other callers.
 */
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.WelvaRia.Util.Scale
{
    public class ScaleType
    {
        public string ScaleTypeName { get; set; }
        public int ScaleTypeId { get; set; }
        public int ScaleDeviceTypeId { get; set; }
        public string ScaleDeviceTypeName { get; set; }

        public static ObservableCollection<ScaleType> getScaleTypes()
        {
            return new ObservableCollection<ScaleType>()
            {
                new ScaleType { ScaleTypeId = 1,  ScaleTypeName = "Весы CAS", ScaleDeviceTypeId = 1, ScaleDeviceTypeName = "Весы"},
                new ScaleType { ScaleTypeId = 3,  ScaleTypeName = "Весы Масса-К", ScaleDeviceTypeId = 1, ScaleDeviceTypeName = "Весы"},
                new ScaleType { ScaleTypeId = 4,  ScaleTypeName = "Аппликатор", ScaleDeviceTypeId = 2, ScaleDeviceTypeName = "Датчик"},
            };
        }
    }
}
