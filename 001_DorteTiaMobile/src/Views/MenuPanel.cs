/*
 * Builds the menu page: a white stack with top padding that holds either the supplied list view or
 * a new MenuListView built from the commands. The commands are used only when no list view is
 * passed in. On iOS the top padding grows from 25 to 60.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using DorteTia.Mobile.Model;

namespace DorteTia.Mobile.Views
{
    public class MenuPanel : ContentPage
    {
        public MenuPanel(List<UICommand> commands, ListView menuListView = null)
        {
            IconImageSource = "menu.png";

            Title = "menu"; // The Title property must be set.

            BackgroundColor = Color.Transparent;

            if (menuListView == null)
                MenuListView = new MenuListView(commands);
            else
                MenuListView = menuListView;

            var contentView = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 25, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    MenuListView
                }
            };

            if (Device.RuntimePlatform == Device.iOS)
                contentView.Padding = new Thickness(0, 60, 0, 0);

            Content = contentView;
        }

        public ListView MenuListView { get; set; }
    }
}
