/*
 * Builds one row of the vehicle list, with an icon above a kilometre label on the left and a
 * column of identifier, plate, driver and model labels on the right. Every element takes its
 * content from a binding to a property of the row's item. The cell therefore holds no data and can
 * be reused for any item exposing ImageSource, IconText, LicensePlate, Driver, Model and TotalKm.
 */
using DorteTia.Mobile;
using MideTec.Resources.Colors;
using Xamarin.Forms;
using Resources;

namespace MideTec.Views
{
    public class VehicleCell : ViewCell
    {
        public VehicleCell()
        {
            var icon = new Image
            {
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            icon.SetBinding(Image.SourceProperty, new Binding("ImageSource"));

            var idLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.FromHex(Colors.LabelTextColor)
            };

            // The interpolated string turns {{0}} into a literal {0}, so the binding's format is
            // the resource label, a colon and the value; for example, a label text Id and an
            // IconText of 7 display as 'Id: 7'.
            idLabel.SetBinding(Label.TextProperty, 
                new Binding("IconText", stringFormat:
                $"{MideTecResources.IdListItemLabel}: {{0}}"));

            var licensePlateLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.FromHex(Colors.LabelTextColor)
            };

            licensePlateLabel.SetBinding(Label.TextProperty, 
                new Binding("LicensePlate", stringFormat: 
                $"{MideTecResources.LicensePlateListItemLabel}: {{0}}"));

            // Driver and model names can be long, so they are cut at the end instead of wrapping
            // past the fixed row height set by VehicleListView.
            var driverLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.FromHex(Colors.LabelTextColor)
            };
            
            driverLabel.SetBinding(Label.TextProperty,
                new Binding("Driver", stringFormat: $"{MideTecResources.DriverListItemLabel}: {{0}}"));


            var modelLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.FromHex(Colors.LabelTextColor)
            };

            modelLabel.SetBinding(Label.TextProperty, 
                new Binding("Model", stringFormat: $"{MideTecResources.ModelListItemLabel}: {{0}}"));

            var kmLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.FromHex(Colors.LabelTextColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            
            // Here the value comes first and the suffix after; for example, 1520 displays as '1520
            // ' followed by the suffix text.
            kmLabel.SetBinding(Label.TextProperty, 
                new Binding("TotalKm", stringFormat: "{0} " + MideTecResources.KmListItemSuffix));

            var imageContainer = App.GetStackContainer(icon, kmLabel);
            imageContainer.Orientation = StackOrientation.Vertical;
            imageContainer.HorizontalOptions = LayoutOptions.Start;
            // A fixed 100-unit width keeps the icon column aligned across rows while the text
            // column takes the remaining space through FillAndExpand.
            imageContainer.WidthRequest = 100;

            var driverContainer = App.GetStackContainer(idLabel, licensePlateLabel, driverLabel, modelLabel);
            driverContainer.Orientation = StackOrientation.Vertical;
            driverContainer.VerticalOptions = LayoutOptions.CenterAndExpand;
            driverContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            driverContainer.Padding = new Thickness(10, 10, 10, 10);

            var mainView = App.GetStackContainer(imageContainer, driverContainer);
            mainView.Orientation = StackOrientation.Horizontal;
            mainView.HorizontalOptions = LayoutOptions.FillAndExpand;
            mainView.Padding = new Thickness(10, 10, 10, 10);

            // Assigning View is what makes the nested containers the cell's visible content.
            View = mainView;
        }
    }
}
