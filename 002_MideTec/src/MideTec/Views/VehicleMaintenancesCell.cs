/*
 * Builds one row of the vehicle maintenance list, binding to properties whose names match
 * VehiclesMaintenanceItem: vehicle code, driver, brand and model, registration year, fuel type,
 * alert count, image, plate and kilometres. The row has three columns side by side. On the left is
 * a 100-unit plate area (image, plate, km), in the middle a vertical text stack, and on the right
 * a narrow alert badge. Every container comes from App.GetStackContainer and then gets its own
 * orientation, options and sizes.
 */
using System;
using DorteTia.Mobile;
using Xamarin.Forms;

namespace MideTec.Views
{
	public class VehicleMaintenancesCell : ViewCell {
	
		/// <summary>
		/// Shared size for the text labels; the plate and km labels use 12 instead.
		/// </summary>
		const int fontSize = 14;
		public VehicleMaintenancesCell () {
			//id veicolo
			Label iconTextLabel = new Label () { FontAttributes = FontAttributes.Bold, FontSize = fontSize, TextColor = Color.FromHex (Resources.Colors.Colors.CoolGrayColor), VerticalOptions = LayoutOptions.End };
			// The resource label is prefixed to the code, so an IconText of "123" shows as that
			// label followed by ": 123".
			iconTextLabel.SetBinding (Label.TextProperty, "IconText",stringFormat: global::Resources.MideTecResources.IdListItemLabel + ": {0}");
			StackLayout textLayout = App.GetStackContainer (iconTextLabel);
			textLayout.Orientation = StackOrientation.Horizontal;
			textLayout.VerticalOptions = LayoutOptions.End;
			textLayout.HorizontalOptions = LayoutOptions.Start;

			
			//Nome driver
			Label driver = new Label () {
				FontAttributes = FontAttributes.None,
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = Color.FromHex (Resources.Colors.Colors.GrayColor),
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			// Items made by CreateFromVehicle never carry a null driver, since a missing one
			// becomes an empty string.
			driver.SetBinding (Label.TextProperty, "Driver");
			
			//Marca modello
			Label brandModel = new Label () {
				FontAttributes = FontAttributes.None,
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = Color.FromHex (Resources.Colors.Colors.CoolGrayColor),
				VerticalOptions = LayoutOptions.Start
			};
			brandModel.SetBinding (Label.TextProperty, "Brand");
			brandModel.IsVisible = brandModel.Text != null && brandModel.Text.Equals ("");

			Label modelLabel = new Label () {
				FontAttributes = FontAttributes.Bold,
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = Color.FromHex (Resources.Colors.Colors.CoolGrayColor),
				VerticalOptions = LayoutOptions.Start
			};
			modelLabel.SetBinding (Label.TextProperty, "Model");

			// Brand and model share one horizontal line, with a 6-unit top padding separating them
			// from the driver line.
			StackLayout brandModelLayout = App.GetStackContainer (brandModel,modelLabel);
			brandModelLayout.Orientation = StackOrientation.Horizontal;
			brandModelLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			brandModelLayout.VerticalOptions = LayoutOptions.EndAndExpand;
			brandModelLayout.Padding = new Thickness(0, 6, 0, 0);


			Label fuelTypeLabel = new Label () {
				FontAttributes = FontAttributes.None,
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = Color.FromHex (Resources.Colors.Colors.GrayColor),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand

			};
			fuelTypeLabel.SetBinding (Label.TextProperty, "Fueltype",stringFormat: "{0}");
			

			Label matriculationYear = new Label () {
				FontAttributes = FontAttributes.None,
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation,
						TextColor = Color.FromHex (Resources.Colors.Colors.GrayColor),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// The yyyy format keeps only the four-digit year of MatriculationDate.
			matriculationYear.SetBinding (Label.TextProperty, "MatriculationDate",stringFormat: "{0:yyyy}");

			// The year comes first and the fuel type is pushed toward the end of the same line.
			StackLayout matriculationFuelLayout = App.GetStackContainer (matriculationYear,fuelTypeLabel);
			matriculationFuelLayout.Orientation = StackOrientation.Horizontal;

			matriculationFuelLayout.VerticalOptions = LayoutOptions.StartAndExpand;
			matriculationFuelLayout.HorizontalOptions = LayoutOptions.StartAndExpand;

				
			// A 25 by 25 box with corner radius 12.5, half its side, draws as a red circle behind
			// the alert count.
			BoxView alertBorder = new BoxView();
			alertBorder.WidthRequest = 25;
			alertBorder.HeightRequest = 25;
			alertBorder.CornerRadius = 12.5;
			alertBorder.VerticalOptions = LayoutOptions.Center;
			alertBorder.Color = Color.Red;

			Label alertTextLabel = new Label ()
			{
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			};

			// White text so the count reads on the red circle.
			alertTextLabel.SetBinding(Label.TextProperty, "NumberOfAlerts", stringFormat: "{0}");

			// The circle fills the whole layout through proportional bounds (0, 0, 1, 1). The
			// count keeps its natural size (-1, -1) and is placed at proportional position (0.5,
			// 0.5), so the number sits centered on the circle.
			AbsoluteLayout alertCountableLayout = new AbsoluteLayout () {
				Padding = 0,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					{ alertBorder, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All },
					{ alertTextLabel, new Rectangle (0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional }
				}
			};

			// The badge shows only when AlertVisualizer is true, which CreateFromVehicle sets for
			// any non-zero alert count.
			alertCountableLayout.SetBinding (AbsoluteLayout.IsVisibleProperty, "AlertVisualizer");

			// Spacing 0 keeps the four text lines tight, top to bottom: code, driver, brand and
			// model, then year and fuel.
			StackLayout textsLayout = App.GetStackContainer(textLayout,driver,brandModelLayout,matriculationFuelLayout);
			textsLayout.Orientation = StackOrientation.Vertical;
			textsLayout.Spacing = 0;

			textsLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
			textsLayout.HorizontalOptions = LayoutOptions.StartAndExpand;

			// A 30-unit column, just wider than the 25-unit circle it holds.
			StackLayout countLayout = App.GetStackContainer (alertCountableLayout);
			countLayout.Orientation = StackOrientation.Vertical;

			countLayout.HorizontalOptions = LayoutOptions.Start;
			countLayout.VerticalOptions = LayoutOptions.Fill;
			countLayout.WidthRequest = 30;


			// Plate area: vehicle icon, plate and kilometres
			Image vehicleImage = new Image() { HeightRequest = 50, WidthRequest = 50 , Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			vehicleImage.SetBinding (Image.SourceProperty, "ImageSource");
			// Rounded-background label, 90 units wide so it fits inside the 100-unit plate column.
			Alrifen.Mobile.Components.CustomLabel plateLabel = new Alrifen.Mobile.Components.CustomLabel () {
				WidthRequest = 90,
				CurvedCornerRadius = 8,
				CurvedBackgroundColor = Color.FromHex (Resources.Colors.Colors.LicensePlateLabelColor),
				HorizontalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 12,
				VerticalOptions = LayoutOptions.Center
			};
			plateLabel.SetBinding (Label.TextProperty, new Binding ("LicensePlate", stringFormat: "{0}"));

			Label kmLabel = new Label () {
				FontAttributes = FontAttributes.Bold,
				FontSize = 12,
				TextColor = Color.FromHex (Resources.Colors.Colors.LabelTextColor),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// TotalKm goes through NumberFormatter first, then the format string appends a space
			// and the km suffix resource to the converted value.
			kmLabel.SetBinding (Label.TextProperty, new Binding ("TotalKm", BindingMode.Default, new Alrifen.Mobile.Converters.NumberFormatter (), null, "{0} " + global::Resources.MideTecResources.KmListItemSuffix));

			StackLayout plateInfoLayout = App.GetStackContainer (vehicleImage, plateLabel, kmLabel);
			plateInfoLayout.Orientation = StackOrientation.Vertical;
			plateInfoLayout.HorizontalOptions = LayoutOptions.Start;
			plateInfoLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			plateInfoLayout.Spacing = 0;
			plateInfoLayout.WidthRequest = 100;

			// Left to right: plate area, texts, alert badge, with 10 units of padding on every
			// side.
			StackLayout mainLayout = App.GetStackContainer (plateInfoLayout,textsLayout,countLayout);
			mainLayout.Orientation = StackOrientation.Horizontal;
			mainLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			mainLayout.Padding = new Thickness (10, 10, 10, 10);


			View = mainLayout;

		}
	}
}
