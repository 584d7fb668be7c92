/*
 * Shows the fleet as a searchable list over a background image and passes tapped vehicles to the
 * navigation controller. The collection is emptied when the page disappears and reloaded from the
 * business service when it appears or on pull-to-refresh. RetrieveVehiclesList fetches and sorts,
 * RefreshList fills the collection, and FilterLocations switches the list's source between the
 * full collection and a filtered view of it.
 */
using MideTec.Resources.Colors;
using MideTec.Services.Business;
using Alrifen.InfoSmartCity.Common.Model;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Resources;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using static RemoteAngelFleet.BaseNavigationController;

namespace MideTec.Views
{
    public class VehiclesListPage : ContentPage
    {
        private SearchBar _searchBar;
        private VehicleListView _listView;
        private StackLayout _layout;
        private Grid _gridLayout;
        private Frame _layoutFrame;
        /// <summary>
        /// Full, unfiltered set of rows; RefreshList fills it and FilterLocations filters from it,
        /// so every view of the list derives from it.
        /// </summary>
        private ObservableCollection<VehicleItem> _listSource = new ObservableCollection<VehicleItem>();
        /// <summary>
        /// Read by RetrieveVehiclesList, which returns null while it is true, and reset to false in
        /// that method's finally block.
        /// </summary>
        private bool _isRetrieving = false;
        /// <summary>
        /// Defaults to Tracking; the page uses it only as the mode sent with a tapped vehicle's
        /// notification.
        /// </summary>
        private NavigationController.VehicleMode _vehicleMode = NavigationController.VehicleMode.Tracking;

        public NavigationController.VehicleMode VehicleMode
        {
            get { return _vehicleMode; }
            set
            {
                _vehicleMode = value;
            }
        }


            public VehiclesListPage()
        {
            Title = MideTecResources.VehiclesListBarTitle;
            
            NavigationPage.SetHasNavigationBar(this, true);
                      
            _gridLayout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
                                   
            _layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Opacity = 1
            };

            

            // The image and the frame both go into the grid's first cell, and the frame, added
            // later, is drawn over the image.
            _gridLayout.Children.Add(new Image()
            {
                Source = "sfondo_ra_fleet_app_quadrato.png",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            });

            _searchBar = new SearchBar
            {
                HeightRequest = 50,
                Placeholder = MideTecResources.SearchBarTip,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SetColor(Device.RuntimePlatform),
                BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                Opacity = 1,
                PlaceholderColor = SetColor(Device.RuntimePlatform)
            };

            // Filtering runs on every keystroke as well as on the search button, each time using
            // the bar's current text.
            _searchBar.TextChanged += (sender, e) =>
            {
                FilterLocations(_searchBar.Text);
            };

            _searchBar.SearchButtonPressed += (sender, e) =>
            {
                FilterLocations(_searchBar.Text);
            };

            _layout.Children.Add(_searchBar);

            // RecycleElement reuses cell instances as rows scroll, which works because VehicleCell
            // takes all its content from bindings.
            _listView = new VehicleListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.FromHex(Colors.PrimaryColor),
                ItemsSource = _listSource,
                IsPullToRefreshEnabled = true,
            };

            // A pull empties the collection through this handler and reloads it through
            // RefreshCommand; RefreshList ends the refresh indicator when done.
            _listView.Refreshing += _listView_Refreshing;

            _listView.RefreshCommand = new Command(() => RefreshList());

            _listView.ItemTapped += (s, e) =>
            {
                if (e.Item == null) return;
                
                // The notification carries the selected item cast to VehicleItem and the current
                // mode; clearing SelectedItem afterwards removes the row's highlight.
                RemoteAngelFleet.BaseNavigationController.Notify("CustomListItemClickedEvent", ((ListView)s).SelectedItem as VehicleItem, _vehicleMode);
                ((ListView)s).SelectedItem = null;
            };

            _layout.Children.Add(_listView);

            _layoutFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Padding = 10,
                Content = _layout
            };

            _gridLayout.Children.Add(_layoutFrame);

            Content = _gridLayout;

            Appearing += VehiclesListPage_Appearing;
            Disappearing += VehiclesListPage_Disappearing;
        }

        private void _listView_Refreshing(object sender, EventArgs e)
        {
            _listSource.Clear();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        
        /// <summary>
        /// Aggiorna la lista dei veicoli ogniqualvolta che si ritorna da altra pagina.
        /// </summary>
        private void VehiclesListPage_Appearing(object sender, EventArgs e)
        {
            // Clearing first empties the list while it reloads.
            _listSource.Clear();
            RefreshList();
        }

        /// <summary>
        /// Svuota la lista quando si abbandona la pagina.
        /// </summary>
        private void VehiclesListPage_Disappearing(object sender, EventArgs e)
        {
            _listSource.Clear();
        }

        private async void RefreshList()
        {
            // RetrieveVehiclesList returns null only while _isRetrieving is set; a null service
            // response comes back as an empty list, which here gives an empty collection and no
            // alert.
            var vehicles = await RetrieveVehiclesList();

            if (vehicles != null)
            {
                // Cleared once the vehicles are here, so a load that overlaps another (a pull while
                // the page's own load runs) does not add them twice.
                _listSource.Clear();
                foreach (var v in vehicles)
                {
                    _listSource.Add(VehicleItem.CreateFromVehicle(v));
                }
                // Resetting ItemsSource to the full collection drops any filtered view, so a
                // search still in the bar is not applied again until its text changes.
                _listView.ItemsSource = _listSource;
            }
            //Se la lista risulta vuota mostro un messggio di errore per avvenuta connessione non riuscita
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertHelper.ConnectionErrorAlert(this);
                });
            }
            // Runs on both branches so the refresh indicator stops whether or not data arrived.
            _listView.EndRefresh();
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower on both sides and succeeds on a substring
        /// of IconText, LicensePlate or Driver; for example, filter 'ab1' matches plate 'AB123CD'.
        /// Blank or whitespace-only text restores the full collection.
        /// </summary>
        internal void FilterLocations(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                _listView.ItemsSource = _listSource;
            }
            else
            {
                _listView.ItemsSource =
                    _listSource.Where(
                        x => x.IconText.ToLower().Contains(filter.ToLower()) ||
                        x.LicensePlate.ToLower().Contains(filter.ToLower()) || 
                        x.Driver.ToLower().Contains(filter.ToLower()));
            }
            _listView.EndRefresh();
        }

        /// <summary>
        /// IsBusy marks the page busy during the service call, and the finally block clears it and
        /// _isRetrieving even if the call throws, letting the exception reach RefreshList.
        /// </summary>
        private async Task<List<Vehicle>> RetrieveVehiclesList()
        {
            if (_isRetrieving)
                return null;

            var vehicles = new List<Vehicle>();

            try
            {
                IsBusy = true;

                var fleetList = await MideTec.Services.Business.MideTec.GetFleetListAsync();

                if (fleetList != null)
                {
                    // Higher Status values come first, and ties are ordered alphabetically by
                    // plate.
                    vehicles = fleetList.Fleet.OrderByDescending(v => v.Status).ThenBy(v => v.LicensePlate).ToList();
                }
            }
            finally
            {
                _isRetrieving = false;
                IsBusy = false;
            }

            return vehicles;
        }

        /// <summary>
        /// Picks the search bar text colour from the running platform: the label colour on iOS, and
        /// white on Android and on any other platform.
        /// </summary>
        private Color SetColor(string device)
        {
            Color color = Color.White;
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

        private void AlertConnectionError()
        {
            AlertHelper.ConnectionErrorAlert(this);
        }

    }
}
