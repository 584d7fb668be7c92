/*
 * Defines the list that shows vehicle maintenance entries and the cell drawn for each row. The
 * list fixes the row height and uses VehicleMaintenanceCell as its template. Each cell binds by
 * property name to a VehicleMaintenanceItem, so its labels and icon follow that item's values. The
 * cell stacks three rows: a coloured circle with an SVG icon over it, then description, model and
 * current kilometres, then remaining days and kilometres aligned to the end. Colore tints the
 * circle, the description and the expiry labels together, so one status value drives the whole
 * row's warning look.
 */
using Xamarin.Forms;
using SkiaSharp;
using System.Linq;
using MideTec.Resources.Colors;
using Alrifen.Mobile.Utilities;
using Alrifen.Mobile.Converters;
using DorteTia.Mobile;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using System.Runtime.CompilerServices;

namespace MideTec.Views {
    public class VehiclesServiceListView : ListView
    {
        /// <summary>
        /// The caching strategy is handed to the base constructor, the only point where a ListView
        /// accepts it, and every row gets the same fixed height of 110.
        /// </summary>
        public VehiclesServiceListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            this.RowHeight = 110;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.ItemTemplate = new DataTemplate(typeof(VehicleMaintenanceCell));
        }
    }

    public class VehicleMaintenanceCell : ViewCell
    {
        /// <summary>
        /// Kept as a field so OnAppearing can reach the drawer that the constructor places in the
        /// layout.
        /// </summary>
        private SvgDrawer svgDrawer = new SvgDrawer();

        public VehicleMaintenanceCell()
        {
            // A 60 by 60 box with corner radius 30 draws as a filled circle whose colour comes
            // from the item's status colour.
            BoxView colorBox = new BoxView
            {                
                WidthRequest = 60,
                HeightRequest = 60,
                CornerRadius = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Binding paths are plain strings, so renaming a VehicleMaintenanceItem property
            // breaks them without any compile error.
            colorBox.SetBinding(BoxView.ColorProperty, "Colore");

            svgDrawer = new SvgDrawer();
            // Icona carries the SVG path text that the drawer renders over the circle.
            svgDrawer.SetBinding(SvgDrawer.PathStrProperty, "Icona");
            AbsoluteLayout svgContainer = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The proportional rectangle (0,0,1,1) with all flags makes the circle fill the
            // container. The drawer added after it is drawn on top, centred at (0.5,0.5) with auto
            // size (-1), so it keeps its own measured size.
            svgContainer.Children.Add(colorBox, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);            
            svgContainer.Children.Add(svgDrawer, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);


            Label labelDescrizione = new Label()
            {                
                FontSize = 12, 
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Resources.Colors.Colors.LabelTextColor),
                LineBreakMode = LineBreakMode.TailTruncation,
                WidthRequest = 150
            };
            labelDescrizione.SetBinding(Label.TextProperty, new Binding("Descrizione", stringFormat: "{0}"));
            // Text colour follows the status, replacing the fixed label colour set above once the
            // binding resolves.
            labelDescrizione.SetBinding(Label.TextColorProperty, "Colore");

            Label labelModel = new Label()
            {
                FontSize = 12, 
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Resources.Colors.Colors.LabelTextColor),
                LineBreakMode = LineBreakMode.TailTruncation,
                WidthRequest = 150
            };
            labelModel.SetBinding(Label.TextProperty, new Binding("Modello", stringFormat: "{0}"));

            Label labelKilometri = new Label()
            {
                FontSize = 12, 
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Resources.Colors.Colors.LabelTextColor),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The value passes through NumberFormatter before the string format appends the
            // kilometre suffix.
            labelKilometri.SetBinding(Label.TextProperty, new Binding("KilometriAttuali", 
                                                                   stringFormat: "{0} " + global::Resources.MideTecResources.KmListItemSuffix, 
                                                                   converter: new NumberFormatter()));

            Label labelRemainingDays = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                FontSize = 12, 
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Resources.Colors.Colors.LabelTextColor)
            };
            // Days and remaining kilometres share the status colour, so a red or warning item
            // shows its expiry in that colour.
            labelRemainingDays.SetBinding(Label.TextProperty, new Binding("GiorniRestanti", stringFormat: "{0} " + global::Resources.MideTecResources.DaysStr));
            labelRemainingDays.SetBinding(Label.TextColorProperty, "Colore");

            Label labelKilometriScadenza = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                FontSize = 12,
                HeightRequest = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(Resources.Colors.Colors.LabelTextColor)
            };
            labelKilometriScadenza.SetBinding(Label.TextProperty, new Binding("KilometriRestanti",
                                                                              stringFormat: "{0} " + global::Resources.MideTecResources.KmListItemSuffix,
                                                                              converter: new NumberFormatter()));
            labelKilometriScadenza.SetBinding(Label.TextColorProperty, "Colore");

            // Each row comes from App.GetStackContainer and then gets its orientation and
            // alignment here. The labels row runs horizontally and the expiry row is pushed to the
            // end edge.
            var iconRow = App.GetStackContainer(svgContainer);
            iconRow.HorizontalOptions = LayoutOptions.Center;
            iconRow.VerticalOptions = LayoutOptions.Center;

            var labelRow = App.GetStackContainer(labelDescrizione, labelModel, labelKilometri);
            labelRow.Orientation = StackOrientation.Horizontal; 
            labelRow.VerticalOptions = LayoutOptions.CenterAndExpand;
            labelRow.HorizontalOptions = LayoutOptions.StartAndExpand;

            var expiryRow = App.GetStackContainer(labelRemainingDays, labelKilometriScadenza);
            expiryRow.Orientation = StackOrientation.Horizontal;
            expiryRow.VerticalOptions = LayoutOptions.FillAndExpand;
            expiryRow.HorizontalOptions = LayoutOptions.End;

            var stackCell = App.GetStackContainer(iconRow, labelRow, expiryRow);
            stackCell.Orientation = StackOrientation.Vertical;

            stackCell.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackCell.VerticalOptions = LayoutOptions.Center; 
            stackCell.Padding = new Thickness(10, 10, 10, 10); 

            View = stackCell;
        }

        /// <summary>
        /// Asks the SVG drawer to redraw when the cell appears, so the icon is painted again for
        /// the cell's current item.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            svgDrawer.InvalidateSurface();
        }
    }
}
