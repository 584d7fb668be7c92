/*
 * A ListView with fixed 110-unit rows that fills the vertical space, with every row built as a
 * SetDeviceCell.
 */
using MideTec.Resources.Colors;
using Xamarin.Forms;

namespace MideTec.Components
{
    public class SetDeviceListView
        : ListView
    {
        public SetDeviceListView()
        {
            this.RowHeight = 110;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.ItemTemplate = new DataTemplate(typeof(SetDeviceCell));
        }        
    }
}
