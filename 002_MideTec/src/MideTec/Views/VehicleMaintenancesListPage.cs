/*
 * Builds and runs a Xamarin.Forms page that lists the open maintenances of one vehicle, most
 * urgent first. The constructor lays out a background image under a frame that holds a search bar,
 * a list view and an empty-list label, then starts GetConfiguration without awaiting it. Once the
 * configuration arrives, it is stored in static properties shared by every instance, and
 * RefreshList fills _listSource from RetrieveMaintenancesList. RetrieveMaintenancesList fetches
 * maintenances for all vehicles, keeps the non-past ones of
 * NavigationController.MaintenanceVehicleId, ranks them by urgency and sorts them. The search bar
 * swaps the list's ItemsSource for a filtered view, and the static ToRefresh flag makes the next
 * OnAppearing reload the list.
 */
using System;
using System.Threading.Tasks;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Xamarin.Forms;
using XLabs.Ioc;
using DorteTia.Mobile.Model;
using System.Collections.Generic;
using MideTec.Services.Business;
using System.Linq;
using MideTecBusiness = MideTec.Services.Business.MideTec;

namespace MideTec.Views
{
    public class VehicleMaintenancesListPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor only when the user has the MAINTENANCE_PLUS service; tapping
        /// it runs BtnAddMaintenance_Clicked.
        /// </summary>
        private ToolbarItem _itemAddMaintenance;

        SearchBar _searchBar;
        VehiclesServiceListView _listView;

        Label _emptyListLabel;
        StackLayout _layout;
        Grid _gridLayout;
        Frame _layoutFrame;

		/// <summary>
		/// Static, so one configuration is shared by every instance of this page; GetConfiguration
		/// overwrites it on each construction.
		/// </summary>
		static Alrifen.InfoSmartCity.Common.Model.Integration.Configuration configuration;

        /// <summary>
        /// Vehicle details from the constructor, passed with each maintenance into
        /// VehicleMaintenanceItem.CreateFromMaintenance when rows are built; actualKms also feeds
        /// the kilometre countdown in RetrieveMaintenancesList.
        /// </summary>
        public string licensePlate { get; set; }
        public string vehicleIconText { get; set; }

        public float? actualKms { get; set; }
        public string model { get; set; }
        public string brand { get; set; }
        public DateTime immatriculationDate { get; set; }
        public string fuelType { get; set; }

        /// <summary>
        /// Shared object whose MaintenanceList GetMaintenancesIcon replaces with the sorted
        /// configuration list; the same object is handed to every VehicleMaintenanceItem.
        /// </summary>
        static MaintenanceTypesList maintenanceTypesList = new MaintenanceTypesList();
        /// <summary>
        /// Filled from Configuration.AlertoffsetList by GetAlertOffset and exposed through the
        /// static AlertOffsetModel property.
        /// </summary>
        static List<Alertoffset> alertOffsetModel = new List<Alertoffset>();

        // list on which performing most actions
        readonly SmartObservableCollection<VehicleMaintenanceItem> _listSource = new SmartObservableCollection<VehicleMaintenanceItem>();
        // maintenance state
        NavigationController.MaintenanceState _maintenanceState = NavigationController.MaintenanceState.Modify;
        /// <summary>
        /// Holds the constructor argument only until the first fetch; RetrieveMaintenancesList then
        /// replaces it with the filtered server data on every refresh.
        /// </summary>
        List<Maintenance> maintenances = null;
        List<VehicleMaintenance> vehicles = new List<VehicleMaintenance>();
        /// <summary>
        /// Static, so ToRefresh can be set from outside the page; OnAppearing reloads while it is
        /// true and OnDisappearing clears it.
        /// </summary>
        static bool _toRefresh = false;

        /// <summary>
        /// Rows are not built here: the list stays empty until the configuration request started by
        /// GetConfiguration completes and triggers the first RefreshList.
        /// </summary>
        public VehicleMaintenancesListPage(string licensePlate, string vehicleIconText, List<Maintenance> maintenances, float? actualKms, string brand, string model, DateTime immatriculationDate, string fuelType)
        {
            Title = global::Resources.MideTecResources.ServiceStr;

            this.licensePlate = licensePlate;
            this.vehicleIconText = vehicleIconText;
            this.maintenances = maintenances;

            this.actualKms = actualKms;
            this.brand = brand;
            this.model = model;
            this.immatriculationDate = immatriculationDate;
            this.fuelType = fuelType;

            GetConfiguration();

            NavigationPage.SetHasNavigationBar(this, true);

            //ADD MAINTENANCE BUTTON
            if (NavigationController.UserRoles.Where(x => x.ServiceCode == "MAINTENANCE_PLUS").FirstOrDefault() != null)
            {
                if (_itemAddMaintenance == null || !ToolbarItems.Contains(_itemAddMaintenance))
                {
                    // Text, icon, activation callback, order and priority 0 for the add toolbar
                    // button.
                    _itemAddMaintenance = new ToolbarItem(global::Resources.MideTecResources.SelectIntervalStr, "ic_add_circle_outline.png", BtnAddMaintenance_Clicked, ToolbarItemOrder.Default, 0);
                    ToolbarItems.Add(_itemAddMaintenance);
                }
            }

            // Background image and frame are both added to the grid's single cell, so the frame is
            // drawn over the image.
            _gridLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _layout = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Opacity = 1
            };

            var background = new Image();
            background.Source = "sfondo_ra_fleet_app_quadrato.png";
            background.VerticalOptions = LayoutOptions.FillAndExpand;
            background.HorizontalOptions = LayoutOptions.FillAndExpand;
            background.Aspect = Aspect.AspectFill;
            _gridLayout.Children.Add(background);

            // Text and placeholder colours come from SetColor, which varies by platform, while the
            // background uses the app's primary colour.
            _searchBar = new SearchBar
            {
                HeightRequest = 50,
                Placeholder = global::Resources.MideTecResources.GenericSearchStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SetColor(Device.RuntimePlatform),
                BackgroundColor = Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                Opacity = 1,
                PlaceholderColor = SetColor(Device.RuntimePlatform)
            };

            //quando sto ricercando modifico la lista stampata in output con i valori di ricerca inseriti
            _searchBar.TextChanged += (sender, e) => { FilterLocations(_searchBar.Text); };

            // Applies the same filter as TextChanged, so pressing search on the keyboard
            // re-applies the current text.
            _searchBar.SearchButtonPressed += (sender, e) =>
            {
                FilterLocations(_searchBar.Text);
            };

            _layout.Children.Add(_searchBar);

            // RecycleElement lets the list view reuse cells as rows scroll.
            _listView = new VehiclesServiceListView(ListViewCachingStrategy.RecycleElement);
            _listView.SeparatorVisibility = SeparatorVisibility.Default;
            _listView.SeparatorColor = Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor);
            //ListView
            _listView.ItemsSource = _listSource;
            _listView.IsPullToRefreshEnabled = true;
            // On pull-to-refresh the Refreshing handler empties _listSource and the command
            // reloads it through RefreshList.
            _listView.Refreshing += _listView_Refreshing;
            _listView.RefreshCommand = new Command(() => { RefreshList(); });
            _listView.ItemTapped += ((s, e) =>
            {
                // Taps that carry no item are ignored.
                if (e.Item == null) return;

                //check service
                if (NavigationController.UserRoles.Where(x => x.ServiceCode == "MAINTENANCE_PLUS").FirstOrDefault() != null)
                    RemoteAngelFleet.BaseNavigationController.Notify("MaintenanceSelected", ((ListView)s).SelectedItem as VehicleMaintenanceItem, _maintenanceState);

                ((ListView)s).SelectedItem = null; //disable selection on target view itself
            });
            _layout.Children.Add(_listView);

            _emptyListLabel = new Label();
            // Users who may add maintenances get an extra hint appended to the empty-list message.
            _emptyListLabel.Text = NavigationController.UserRoles.Where(x => x.ServiceCode == "MAINTENANCE_PLUS").FirstOrDefault() != null ? 
                global::Resources.MideTecResources.EmptyMaintenancesListStr + " " + global::Resources.MideTecResources.AddNewMaintenanceOrDeadline : 
                global::Resources.MideTecResources.EmptyMaintenancesListStr;
            // Stays hidden until RefreshList receives a list with zero items.
            _emptyListLabel.IsVisible = false;
            _emptyListLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            _emptyListLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            _emptyListLabel.HorizontalTextAlignment = TextAlignment.Center;
            _layout.Children.Add(_emptyListLabel);

            _layoutFrame = new Frame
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

        /// <summary>
        /// The shared state is switched to New before navigating, so the page opened as
        /// ADDMAINTENANCEDETAIL reads it as a creation.
        /// </summary>
        void BtnAddMaintenance_Clicked()
        {
            NavigationController.CurrentMaintenanceState = NavigationController.MaintenanceState.New;
            RemoteAngelFleet.BaseNavigationController.NavigateTo("ADDMAINTENANCEDETAIL");
        }

        /// <summary>
        /// Sent along with each tap notification; starts as Modify unless a caller changes it.
        /// </summary>
        public NavigationController.MaintenanceState MaintenanceState
        {
            get { return _maintenanceState; }
            set { _maintenanceState = value; }
        }

        /// <summary>
        /// Empties the rows at the start of a pull-to-refresh; RefreshList clears again when its
        /// reply arrives.
        /// </summary>
        void _listView_Refreshing(object sender, EventArgs e)
        {
            _listSource.Clear();
        }

        /// <summary>
        /// Adds nothing beyond the base layout pass.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override void OnAppearing()
        {
            // RefreshList is async void, so base.OnAppearing runs while the fetch is still
            // pending.
            if (_toRefresh) RefreshList();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Clearing on leave means the next appearance reloads only if ToRefresh is set again
            // while the page is hidden.
            _toRefresh = false;
            base.OnDisappearing();
        }

		/// <summary>
		/// async void lets the constructor start loading without awaiting. The icon list, alert
		/// offsets and first list refresh all depend on Configuration, so they run only after it
		/// arrives; a failed fetch shows a connection alert instead.
		/// </summary>
		async void GetConfiguration()
		{
            // Stored statically even when null, so a failed fetch also clears the configuration
            // other instances see.
            Configuration = await MideTecBusiness.GetConfiguration();
            if (Configuration == null)
            {
                AlertHelper.ConnectionErrorAlert(this);
                return;
            }
			// GetMaintenancesIcon starts the first RefreshList; GetAlertOffset runs once that
			// refresh reaches its first await.
			GetMaintenancesIcon();
            GetAlertOffset();
		}

		public static MaintenanceTypesList MaintenanceTypesList { 
			get {
				return maintenanceTypesList;
			} 
			set
			{
				maintenanceTypesList = value;

			}
		}

        public static List<Alertoffset> AlertOffsetModel { get { return alertOffsetModel; } set { alertOffsetModel = value; } }

        public static bool ToRefresh { get { return _toRefresh; } set { _toRefresh = value; } }

		public static Alrifen.InfoSmartCity.Common.Model.Integration.Configuration Configuration
		{
			get
			{
				return configuration;
			}

			set
			{
				configuration = value;
			}
		}

		/// <summary>
		/// Must run before the first RefreshList so rows are built with the sorted type list.
		/// </summary>
		void GetMaintenancesIcon()
		{
			// Types sorted alphabetically by Description.
			List<GetMaintenanceType> newList = Configuration.MaintenanceList.OrderBy(x => x.Description).ToList();

			// The shared object is updated in place, so items created afterwards receive the
			// sorted list.
			MaintenanceTypesList.MaintenanceList = newList;

            RefreshList();
		}

        /// <summary>
        /// Shows the refresh spinner, awaits the ranked list, rebuilds _listSource from it and
        /// picks one of three outcomes: rows, empty-label, or connection alert.
        /// </summary>
        async void RefreshList()
        {
            _listView.IsRefreshing = true;

            var data = await RetrieveMaintenancesList();
            // The list is cleared once the reply is here, so overlapping refreshes do not both add
            // their rows.
            _listSource.Clear();

            // Null means the request failed; an empty list means the vehicle has no open
            // maintenances.
            if (data != null && data.Count > 0)
            {
                _listView.IsVisible = true;
                _emptyListLabel.IsVisible = false;

                foreach (var intervention in data)
                {
                    _listSource.Add(VehicleMaintenanceItem.CreateFromMaintenance(licensePlate, vehicleIconText, intervention, brand, model, immatriculationDate, fuelType, actualKms, MaintenanceTypesList));
                }
            }
            else if (data != null && data.Count == 0)
            {
                IsBusy = false;
                _listView.IsVisible = false;
                _emptyListLabel.IsVisible = true;
            }
            else
            {
                // The alert is posted to the main thread.
                Device.BeginInvokeOnMainThread(() => { AlertHelper.ConnectionErrorAlert(this);});
            }

            // Reached in all three branches, so the spinner always stops.
            _listView.IsRefreshing = false;
        }

        /// <summary>
        /// Case-insensitive substring match on Descrizione or Note; for example, "OIL" matches a
        /// Descrizione of "Oil change". Empty or whitespace text restores the full collection.
        /// </summary>
        internal void FilterLocations(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                _listView.ItemsSource = _listSource;
            }
            else
            {
                _listView.ItemsSource = _listSource.Where(x => x.Descrizione.ToLower().Contains(filter.ToLower())
                || x.Note.ToLower().Contains(filter.ToLower()));
            }

            // Also stops a pull-to-refresh spinner that may be running when the filter is applied.
            _listView.EndRefresh();
        }

        /// <summary>
        /// Returns null on a failed request, otherwise the selected vehicle's non-past maintenances
        /// with OrderID set and sorted by it; IsBusy is true only while this runs, including the
        /// early return.
        /// </summary>
        async Task<List<Maintenance>> RetrieveMaintenancesList()
        {
            List<Maintenance> maintenancesOrdered = new List<Maintenance>();
            try
            {
                this.IsBusy = true;

                List<VehicleMaintenance> vehiclesMaintenance = await MideTecBusiness.GetVehicleMaintenancesList();
                // A failed request gives null, which the caller reports as a connection error.
                if (vehiclesMaintenance == null)
                    return null;

                // Keeps only the vehicle selected in NavigationController and drops past items. A
                // vehicle with no entry gets an empty list.
                maintenances = vehiclesMaintenance.Where(x => x.VehicleId == NavigationController.MaintenanceVehicleId).SelectMany(x => x.Maintenances).Where(x => x.MaintenanceStatus != (int)MaintenanceStatus.PAST).ToList();

                foreach (var m in maintenances)
                {
                    // Ordering rank: RED means expired, VIOLET means inside an alert threshold, 0
                    // means not yet near. Sorting descending on this puts expired items first.
                    var orderID = 0;
                    // Lifted nullable arithmetic: null when either the expiry kilometres or
                    // actualKms is null. Example: expiry 30000 and actualKms 28500 give 1500 km
                    // left.
                    double? deltaKM = (m.ExpiryKilometers is null ? (double?)null : Convert.ToDouble(m.ExpiryKilometers)) - (actualKms is null ? (double?)null : Convert.ToDouble(actualKms));
                    // Fractional days from now until the expiry date; negative once the date has
                    // passed.
                    double? deltaDays = m.ExpiryDate is null ? (double?)null : (((DateTime)m.ExpiryDate) - DateTime.Now).TotalDays;

                    if (deltaDays != null && deltaKM != null)
                    {
                        // With both limits known, either limit being passed makes the item RED; 0
                        // km left is not yet RED, but 0 days left is.
                        if (deltaKM < 0 || deltaDays <= 0)
                            orderID = (int)ViewState.RED;
                        else
                        {
                            // Any day threshold at or above the days left gives VIOLET: 10 days
                            // left with thresholds 30 and 7 matches on 30.
                            foreach (var alert in m.AlertOffsets.DD)
                            {
                                if (deltaDays > 0 && deltaDays <= alert)
                                {
                                    orderID = (int)ViewState.VIOLET;
                                    break;
                                }
                            }

                            // Both loops run even when the day check already matched; they can
                            // only raise the rank to VIOLET, so the order of the two loops does not
                            // change the result.
                            foreach (var alert in m.AlertOffsets.KM)
                            {
                                // Same rule for kilometres: 1500 km left with thresholds 1000 and
                                // 2000 matches on 2000.
                                if (deltaKM <= alert && deltaKM >= 0)
                                {
                                    orderID = (int)ViewState.VIOLET;
                                    break;
                                }
                            }
                        }
                    }
                    else if (deltaKM != null)
                    {
                        if (deltaKM < 0)
                            orderID = (int)ViewState.RED;
                        else
                        {
                            foreach (var alert in m.AlertOffsets.KM)
                            {
                                if (deltaKM <= alert && deltaKM >= 0)
                                {
                                    orderID = (int)ViewState.VIOLET;
                                    break;
                                }
                            }
                        }
                    }
                    else if (deltaDays != null)
                    {
                        if (deltaDays < 0)
                            orderID = (int)ViewState.RED;
                        else
                        {
                            foreach (var alert in m.AlertOffsets.DD)
                            {
                                if (deltaDays > 0 && deltaDays <= alert)
                                {
                                    orderID = (int)ViewState.VIOLET;
                                    break;
                                }
                            }
                        }
                    }

                    // The rank is stored on the Maintenance itself, so it travels with the object
                    // into VehicleMaintenanceItem.
                    m.OrderID = orderID;
                }

                // OrderByDescending is a stable sort, so items of equal rank keep the order the
                // server returned.
                maintenancesOrdered = maintenances.OrderByDescending(x => x.OrderID).ToList();
            }
            finally
            {
                this.IsBusy = false;
            }

            // Empty when the selected vehicle has no entry or only past items, which RefreshList
            // shows as the empty-list label.
            return maintenancesOrdered;
        }

		/// <summary>
		/// Switches on Device.RuntimePlatform: iOS gets LabelTextColor, Android and every other
		/// platform get white.
		/// </summary>
		Color SetColor(string device)
		{
			Color colore = Color.White;
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
                    colore = Color.FromHex(MideTec.Resources.Colors.Colors.LabelTextColor);
					break;
				case Device.Android:
					colore = Color.White;
					break;
				default:
					break;
			}
			return colore;
		}

        void GetAlertOffset()
        {
            // Copies the list reference into the static property.
            AlertOffsetModel = Configuration.AlertoffsetList;
        }
    }
}
