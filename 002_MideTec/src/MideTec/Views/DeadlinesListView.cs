/*
 * Deadline list whose fixed-height rows are each drawn by a VehicleMaintenanceCell, with the
 * caching strategy chosen by the caller.
 */
using Xamarin.Forms;

namespace MideTec.Views
{
    /// <summary>
    /// Deadlines list view
    /// </summary>
    public class DeadlinesListView : ListView
    {
        public DeadlinesListView (ListViewCachingStrategy strategy) : base (strategy)
        {
            /** Base configuration */
            RowHeight = 110;
            VerticalOptions = LayoutOptions.FillAndExpand;
            /** Cell template */
            ItemTemplate = new DataTemplate(typeof(VehicleMaintenanceCell));
        }
    }
}
