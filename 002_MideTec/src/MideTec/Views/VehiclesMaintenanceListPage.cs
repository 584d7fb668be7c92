/*
 * Shows a searchable, pull-to-refresh list of vehicles with their maintenance alert counts, and
 * keeps the details of the last tapped vehicle for the next page. Each load goes through
 * RefreshList, which awaits RetrieveVehicleMaintenancesList. That method fetches the vehicles,
 * drops past maintenances, counts expired ones per vehicle and sorts by that count before the list
 * source is rebuilt. The search bar swaps the list's items for a filtered view of the same source.
 * A tap copies the row's fields into the selected-vehicle fields before notifying navigation, so
 * the getters return values from the last tap. GetMaintenancesForSelectedVehicle reads the cached
 * vehicles and ranks one vehicle's maintenances by urgency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;


using DorteTia.Mobile.Model;

using Resources;
using RemoteAngelFleet;
using MideTec.Resources.Colors;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using MideTec.Services.Business;

namespace MideTec.Views
{
	public class VehiclesMaintenanceListPage : ContentPage
	{
		#region PRIVATES

		private SearchBar _searchBar;
		private VehicleMaintenancesListView _listView;
		/// <summary>
		/// Source bound to the list; FilterLocations may replace ItemsSource with a filtered
		/// sequence over it, and an empty filter binds it back.
		/// </summary>
		private SmartObservableCollection<VehiclesMaintenanceItem> _listSource = new SmartObservableCollection<VehiclesMaintenanceItem>();
		private StackLayout _layout;
		/// <summary>
		/// Mode sent with every selection notification.
		/// </summary>
		private NavigationController.VehicleMode _vehicleMode = NavigationController.VehicleMode.VehiclesMaintenances;
		private Grid _gridLayout;
		private Frame _layoutFrame;
		private string _selectedLicensePlate = null;
		private string _selectedVehicleIconText = null;
		private string _selectedDriver = null;
		/// <summary>
		/// Starts at 0 rather than null, so GetSelectedActualKms returns 0 before any tap.
		/// </summary>
		private float? _selectedActualKms = 0;
		private string _selectedBrand = null;
		private string _selectedModel = null;
		private DateTime _selectedMatriculationDate;
		private string _selectedFuelType = null;

		/// <summary>
		/// Last loaded list; GetMaintenancesForSelectedVehicle reads from it, so it only holds
		/// vehicles from the latest successful load.
		/// </summary>
		private List<VehicleMaintenance> vehicles = new List<VehicleMaintenance>();

		#endregion

		#region CONSTRUCTOR

		public VehiclesMaintenanceListPage()
		{
			Title = MideTecResources.ServiceStr;
			NavigationPage.SetHasNavigationBar(this, true);

			_gridLayout = new Grid()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			_layout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Opacity = 1.0,
				Spacing = 0.0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			Image backgroundImage = new Image();
			backgroundImage.Source = ImageSource.FromFile("sfondo_ra_fleet_app_quadrato.png");
			backgroundImage.VerticalOptions = LayoutOptions.FillAndExpand;
			backgroundImage.HorizontalOptions = LayoutOptions.FillAndExpand;
			backgroundImage.Aspect = Aspect.AspectFill;

			// The background image is added first, so the frame added later to the same grid cell
			// is drawn over it.
			_gridLayout.Children.Add(backgroundImage);

			_searchBar = new SearchBar()
			{
				HeightRequest = 50,
				Placeholder = MideTecResources.SearchBarTip,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = SetColor(Device.RuntimePlatform),
				BackgroundColor = Color.FromHex(Colors.PrimaryColor),
				Opacity = 1.0,
				PlaceholderColor = SetColor(Device.RuntimePlatform)
			};

			// Filtering runs on every text change as well as on the search button, so the list
			// follows the text as it is typed.
			_searchBar.TextChanged += (sender, e) =>
			{
				FilterLocations(_searchBar.Text);
			};

			_searchBar.SearchButtonPressed += (sender, e) =>
			{
				FilterLocations(_searchBar.Text);
			};

			_layout.Children.Add(_searchBar);

			_listView = new VehicleMaintenancesListView(ListViewCachingStrategy.RecycleElement);
			_listView.SeparatorVisibility = SeparatorVisibility.None;
			_listView.SeparatorColor = Color.FromHex(Colors.PrimaryColor);
			_listView.ItemsSource = _listSource;
			_listView.IsPullToRefreshEnabled = true;

			// Pull-to-refresh both clears the source through this handler and reloads it through
			// the command; RefreshList ends the refreshing state.
			_listView.Refreshing += _listView_Refreshing;
			_listView.RefreshCommand = new Command(() =>
			{
				RefreshList();
			});

			_listView.ItemTapped += (s, e) =>
			{
				// Taps that carry no item are ignored.
				if (e.Item == null) return;

				// The row is read from SelectedItem, which is cleared at the end so no row stays
				// highlighted.
				var item = ((ListView)s).SelectedItem as VehiclesMaintenanceItem;
				_selectedVehicleIconText = item.IconText;
				_selectedLicensePlate = item.LicensePlate;
				// TotalKm is held as text on the item and parsed here; for example "12500" gives
				// 12500.
				_selectedActualKms = float.Parse(item.TotalKm);
				_selectedDriver = item.Driver;
				_selectedBrand = item.Brand;
				_selectedModel = item.Model;
				_selectedMatriculationDate = item.MatriculationDate;
				_selectedFuelType = item.Fueltype;
				// Navigation is notified once the selected fields are stored, since the next page
				// reads them.
				BaseNavigationController.Notify("VehicleMaintenancesSelected", item, _vehicleMode);
				((ListView)s).SelectedItem = null;
			};

			_layout.Children.Add(_listView);

			_layoutFrame = new Frame()
			{
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HasShadow = false,
				Padding = new Thickness(10),
				Content = _layout
			};

			_gridLayout.Children.Add(_layoutFrame);

			Content = _gridLayout;
		}

		void _listView_Refreshing(object sender, EventArgs e)
		{
			// Empties the list while a pull-to-refresh reload runs.
			_listSource.Clear();
		}

		#endregion

		#region METHODS

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		protected override void OnAppearing()
		{
			// Reloads each time the page appears, so coming back from another page shows fresh
			// data.
			RefreshList();
			base.OnAppearing();
		}

		private async void RefreshList()
		{
			// The awaited result is null when the fetch failed; an empty list just leaves the list
			// empty.
			List<VehicleMaintenance> result = await RetrieveVehicleMaintenancesList();
			_listSource.Clear();
			if (result != null) foreach (var item in result) _listSource.Add(VehiclesMaintenanceItem.CreateFromVehicle(item));
			else
			{
				// The alert is UI work, so it is posted to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					AlertHelper.ConnectionErrorAlert(this);
				});
			}
			// Ends the refresh spinner whether or not the load succeeded.
			_listView.EndRefresh();
		}

		#endregion

		#region FILTER

		internal void FilterLocations(string filter)
		{
			// Matching ignores case and checks icon text, plate and driver; for example "ab"
			// matches plate "AB123". The filtered result is a plain sequence, so it gets none of
			// the source's change notifications.
			if (string.IsNullOrWhiteSpace(filter)) _listView.ItemsSource = _listSource;
			else _listView.ItemsSource = _listSource.Where(x => (x.IconText.ToLower().Contains(filter.ToLower()) || x.LicensePlate.ToLower().Contains(filter.ToLower()) || x.Driver.ToLower().Contains(filter.ToLower())));
			_listView.EndRefresh();
		}

		#endregion

		#region HANDLE MAINTENANCES

		async Task<List<VehicleMaintenance>> RetrieveVehicleMaintenancesList()
		{
			var result = new List<VehicleMaintenance>();
			try
			{
				// IsBusy is set for the fetch and cleared in finally, even when the fetch throws.
				IsBusy = true;
				// Replaces the cache that GetMaintenancesForSelectedVehicle reads.
				vehicles = await global::MideTec.Services.Business.MideTec.GetVehicleMaintenancesList();
				foreach (var vehicle in vehicles)
				{
					// Past maintenances are removed from each vehicle in place, so the cache holds
					// only current ones.
					vehicle.Maintenances.RemoveAll(x => (x.MaintenanceStatus == (int)MaintenanceStatus.PAST));
					int alertNumber = 0;
					foreach (var maintenance in vehicle.Maintenances)
					{
						var deadlineKms = maintenance.ExpiryKilometers;
						// A missing expiry date gives 0 days, and only the kilometers are checked then.
						var deadlineDate = maintenance.ExpiryDate != null ? (maintenance.ExpiryDate.Value - DateTime.Now).TotalDays : 0;
						var remainingKms = deadlineKms - vehicle.ActualKilometers;
						// A maintenance counts as an alert when its kilometers are exceeded or its
						// date has passed; for example, expiry at 20000 km with 20500 driven gives
						// -500 and counts.
						if (remainingKms < 0 || (maintenance.ExpiryDate != null && deadlineDate <= 0)) alertNumber++;
					}
					vehicle.AlertsNumber = alertNumber;
				}
			}
			catch (Exception)
			{
				// A failed fetch gives null, which RefreshList reports as a connection error.
				vehicles = null;
			}
			finally
			{
				// Vehicles are ordered by alert count, most alerts first.
				result = vehicles?.OrderByDescending(x => x.AlertsNumber).ToList();
				IsBusy = false;
			}

			return result;
		}

		/// <summary>
		/// Ranks one cached vehicle's maintenances: RED when expired by kilometers or date, VIOLET
		/// when due within 7 days or 1000 km, otherwise 0. The list is then sorted by OrderID in
		/// descending order.
		/// </summary>
		public List<Maintenance> GetMaintenancesForSelectedVehicle(int vehicleId)
		{
			var vehicle = vehicles.Where(x => x.VehicleId == vehicleId).FirstOrDefault();
			var kilometers = vehicle.ActualKilometers;
			var result = vehicle.Maintenances.Where(x => x.MaintenanceStatus != (int)MaintenanceStatus.PAST).ToList();
			foreach (var res in result)
			{
				// Remaining kilometers; for example, expiry at 30000 with 29500 driven gives 500,
				// which is within 1000 and so is VIOLET unless the date has already expired.
				var deadlineKms = res.ExpiryKilometers - kilometers;
				var deadlineDate = res.ExpiryDate != null ? (res.ExpiryDate.Value - DateTime.Now).TotalDays : 0;

				var orderID = 0;
				var hasCurrentDateExpired = res.ExpiryDate != null && deadlineDate <= 0;
				var hasKilometersExpired = deadlineKms < 0;

				// Due soon means more than 0 and at most 7 days left, for example 3.5 days.
				var hasCurrentDateToExpire = deadlineDate > 0 && deadlineDate <= 7;
				var hasKilometersToExpire = deadlineKms <= 1000 && deadlineKms >= 0;

				// With no expiry date, deadlineDate is 0 and only the kilometers rank the maintenance.
				if (deadlineDate != 0 || deadlineKms != null)
				{
					// The expired checks come first, so a maintenance that has expired is RED even
					// if it also falls in the due-soon window.
					if (hasKilometersExpired || hasCurrentDateExpired)
						orderID = (int)ViewState.RED;
					else if (hasKilometersToExpire || hasCurrentDateToExpire)
						orderID = (int)ViewState.VIOLET;
				}

				res.OrderID = orderID;
			}

			// PAST entries were already excluded when result was built; the filter is applied
			// again before sorting.
			return result.Where(x => x.MaintenanceStatus != (int)MaintenanceStatus.PAST).OrderByDescending(x => x.OrderID).ToList();
		}

		#endregion

		/// <summary>
		/// Returns the kilometers stored on the last tap, or 0 before any tap.
		/// </summary>
		public float? GetSelectedActualKms()
		{
			return _selectedActualKms;
		}

		/// <summary>
		/// Like the other string getters, this returns an empty string when no value was stored.
		/// </summary>
		public string GetSelectedBrand()
		{
			return _selectedBrand != null ? _selectedBrand : "";
		}

		public string GetSelectedModel()
		{
			return _selectedModel != null ? _selectedModel : "";
		}

		public string GetSelectedLicensePlate()
		{
			return _selectedLicensePlate != null ? _selectedLicensePlate : "";
		}

		public string GetSelectedVehicleIconText()
		{
			return _selectedVehicleIconText != null ? _selectedVehicleIconText : "";
		}

		/// <summary>
		/// Holds the default DateTime until a row is tapped.
		/// </summary>
		public DateTime GetSelectedMatriculationDate()
		{
			return _selectedMatriculationDate;
		}

		public string GetSelectedFuelType()
		{
			return _selectedFuelType != null ? _selectedFuelType : "";
		}

		/// <summary>
		/// set color of text
		/// </summary>
		/// <returns>The color.</returns>
		/// <param name="device">Device.</param>
		private Color SetColor(string device)
		{
			// Text color is chosen by platform: iOS uses the label color, while Android and other
			// platforms keep white.
			var color = Color.White;
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					color = Color.FromHex(Colors.LabelTextColor);
					break;
				case Device.Android:
					color = Color.White;
					break;
			}
			return color;
		}

		/// <summary>
		/// Shows the same connection error alert that a failed refresh shows.
		/// </summary>
		void AlertConnectionError()
		{
			AlertHelper.ConnectionErrorAlert(this);
		}
	}
}
