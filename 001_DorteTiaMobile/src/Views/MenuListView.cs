/*
 * Lists UI commands as image cells, binding each row's text to the command's Title and its image
 * to the command's Icon, on a transparent background that fills the available height.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using DorteTia.Mobile.Model;

namespace DorteTia.Mobile.Views
{
    public class MenuListView : ListView
    {
        public MenuListView(List<UICommand> commands)
        {
            ItemsSource = commands;

            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            var dataTemplate = new DataTemplate(typeof(ImageCell));
            dataTemplate.SetBinding(TextCell.TextProperty, "Title");
            dataTemplate.SetBinding(ImageCell.ImageSourceProperty, "Icon");

            ItemTemplate = dataTemplate;
        }
    }
}
