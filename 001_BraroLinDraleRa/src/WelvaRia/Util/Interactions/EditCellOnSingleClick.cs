/*
 * Attached to a DataGrid, puts the grid into cell edit mode as soon as a row gains keyboard focus,
 * so a single click starts editing. It hooks GotFocus on each row as the grid loads it and unhooks
 * it when the row unloads, and it removes its grid handlers on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BraroLin.DraleRa.WelvaRia.Util.Interactions
{
    public class EditCellOnSingleClick : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LoadingRow += OnLoadingRow;
            AssociatedObject.UnloadingRow += OnUnloading;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.LoadingRow -= OnLoadingRow;
            AssociatedObject.UnloadingRow -= OnUnloading;
        }

        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.GotFocus += OnGotFocus;
        }

        private void OnUnloading(object sender, DataGridRowEventArgs e)
        {
            e.Row.GotFocus -= OnGotFocus;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus is a routed event that bubbles up from the focused cell to the row, and
            // BeginEdit starts editing the grid's current cell.
            AssociatedObject.BeginEdit(e);
        }
    }
}
