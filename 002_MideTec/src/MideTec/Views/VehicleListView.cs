/*
 * List whose rows are VehicleCell instances at a fixed 130-unit height, using the caching strategy
 * the caller supplies.
 */
using MideTec.Resources.Colors;
using Xamarin.Forms;

namespace MideTec.Views
{
    public class VehicleListView : ListView
    {
        public VehicleListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            RowHeight = 130;
            VerticalOptions = LayoutOptions.FillAndExpand;
            ItemTemplate = new DataTemplate(typeof(VehicleCell));
        }

    }
}
