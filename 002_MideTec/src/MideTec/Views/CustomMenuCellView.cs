/*
 * Builds one menu row as an icon followed by a bold title, both bound to the row's item: Title
 * feeds the label and Icon feeds the SVG drawer's path. Each piece is wrapped by
 * App.GetStackContainer. The two wrapped pieces are then placed side by side in a horizontal stack
 * that fills the cell.
 */
using Xamarin.Forms;
using DorteTia.Mobile;
using SkiaSharp;

namespace MideTec.Views
{
	public class CustomMenuCellView : ViewCell
    {
        public CustomMenuCellView()
        {
			Label title = new Label () { TextColor = Color.Black, FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand};
			title.SetBinding (Label.TextProperty, "Title");

			var titleLayout = App.GetStackContainer(title);
			titleLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
			titleLayout.WidthRequest = 200;

			Alrifen.Mobile.Utilities.SvgDrawer icon = new Alrifen.Mobile.Utilities.SvgDrawer () { HorizontalOptions = LayoutOptions.StartAndExpand, WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.CenterAndExpand };
			// The tint is set once with the primary color parsed from its string form, so only the
			// bound path changes from row to row.
			icon.SetColor (SKColor.Parse (Resources.Colors.Colors.PrimaryColor));
			icon.SetBinding (Alrifen.Mobile.Utilities.SvgDrawer.PathStrProperty, "Icon");
			var iconLayout = App.GetStackContainer(icon);
			iconLayout.HorizontalOptions = LayoutOptions.Start;
			iconLayout.Padding = new Thickness (10, 0);

			var mainLayout = App.GetStackContainer(iconLayout,titleLayout);
			mainLayout.Orientation = StackOrientation.Horizontal;
			mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			mainLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

			View = mainLayout;
        }
    }
}
