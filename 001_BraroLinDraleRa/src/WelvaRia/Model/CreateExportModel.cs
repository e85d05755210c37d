/*
 * Binding data for choosing a shift number for export: a list of wrapped shift numbers, the
 * selected entry and a free-text value.
 */
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.WelvaRia.Model
{
    class CreateExportModel
    {
        public ObservableCollection<ShiftNumberWrapper> ShiftNumbers { get; set; }
        public ShiftNumberWrapper SelectedShiftNumber { get; set; }
        public string ShiftNumber { get; set; }
    }

    public class ShiftNumberWrapper
    {
        public string ShiftNumber { get; set; }
    }
}
