/*
 * A list view preset for maintenance rows: 110-unit rows that fill the vertical space, each drawn
 * by VehicleMaintenancesCell.
 */
using Xamarin.Forms;

namespace MideTec.Views
{
	public class VehicleMaintenancesListView : ListView
	{
		public VehicleMaintenancesListView (ListViewCachingStrategy strategy) : base (strategy)
		{
			RowHeight = 110;
			VerticalOptions = LayoutOptions.FillAndExpand;
			ItemTemplate = new DataTemplate (typeof (VehicleMaintenancesCell));
		}
	}
}
