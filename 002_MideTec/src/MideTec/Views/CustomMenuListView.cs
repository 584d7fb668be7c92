/*
 * Shows a list of UI commands as 54-unit menu rows drawn by CustomMenuCellView, on white with
 * separators hidden.
 */
using DorteTia.Mobile.Model;
using Xamarin.Forms;
using System.Collections.Generic;

namespace MideTec.Views
{
	public class CustomMenuListView : ListView
	{
        public CustomMenuListView(List<UICommand> commands)
        {
			ItemsSource = commands;
			RowHeight = 54;
			VerticalOptions = LayoutOptions.FillAndExpand;
			BackgroundColor = Color.White;
			SeparatorColor = Color.Transparent;
			ItemTemplate = new DataTemplate (typeof(CustomMenuCellView));

        }
    }
}
