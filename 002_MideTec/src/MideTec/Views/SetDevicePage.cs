/*
 * Shows a searchable, pull-to-refresh list of device settings for one command mode, kept current
 * by a SignalR client. RefreshList maps SetDeviceMode to a command number, awaits
 * RetrieveDeviceSettingsList and refills a static collection shared by every instance of the page.
 * The first load runs once the client's start completes; later loads run on each pushed message
 * and on pull-to-refresh. A 5-second timer restarts the client while it is disconnected and counts
 * failures toward a delay alert. Searching swaps the list's ItemsSource for a filtered view, and
 * leaving the page clears the shared collection.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using MideTec.Models;
using MideTec.Resources.Colors;
using Resources;
using DorteTia.Mobile.Model;
using Alrifen.Mobile.SignalR;
using Connectivity = Plugin.Connectivity.CrossConnectivity;
using Alrifen.Mobile;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using MideTec.Components;
using MideTec.Services.Business;
using System.Threading.Tasks;

namespace MideTec.Views
{
    public class SetDevicePage :  ContentPage
    {
        /// <summary>
        /// Static, so every SetDevicePage instance binds to and refills this same collection;
        /// DeviceListCount reports its size and leaving any page empties it.
        /// </summary>
        private static SmartObservableCollection<SetDeviceItem> _listSource =
                     new SmartObservableCollection<SetDeviceItem>();

        private SearchBar _searchBar;
        /// <summary>
        /// Built from the static _signalRUrl; static fields are set before any instance field
        /// initializer runs, so the address is ready here.
        /// </summary>
        private SignalRClient _signalRClient =
                     new SignalRClient(_signalRUrl);

        private SetDeviceListView _listView;
        private StackLayout _layout;
        private Grid _gridLayout;
        private Frame _layoutFrame;
        private int _commandId = 0;

        private ActivityIndicator _activityIndicator;

        /// <summary>
        /// RefreshList overwrites this from SetDeviceMode on each call, so a value assigned from
        /// outside lasts only until the next refresh.
        /// </summary>
        public int CommandId
        {
            get { return _commandId; }
            set { _commandId = value; }
        }

        /// <summary>
        /// Read afresh on each RefreshList call, so a mode set after construction is used by the
        /// first load, which waits for the client start.
        /// </summary>
        private NavigationController.SetDeviceMode _setDeviceMode = NavigationController.SetDeviceMode.EngineLock;
        public NavigationController.SetDeviceMode SetDeviceMode
        {
            get { return _setDeviceMode; }
            set { _setDeviceMode = value; }
        }

        private static string _signalRUrl = Globals.BaseAddress;
        private int _signalRRetry = 6;

        public static int DeviceListCount()
        {
            return _listSource.Count;
        }


        private bool _searching = false;
        public bool IsSearching
        {
            get { return _searching; }
            set { _searching = value;}
        }

        public SetDevicePage()
        {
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
                Opacity =1
            };

            var image = new Image
            {
                Source = "sfondo_ra_fleet_app_quadrato.png",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };

            _gridLayout.Children.Add(image);


            _searchBar = new SearchBar
            {
                Placeholder = MideTecResources.SearchBarTip,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SetColor(Device.RuntimePlatform),
                BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                Opacity= 1,
                PlaceholderColor = SetColor(Device.RuntimePlatform),
            };
            _searchBar.TextChanged += (sender, e) => FilterLocations(_searchBar.Text);

            _searchBar.SearchButtonPressed += (sender, e) => FilterLocations(_searchBar.Text);
            _layout.Children.Add(_searchBar);


            //mostro spinner attesa refresh
            IsBusy = true;
            _activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 1,
                IsRunning = true,
                IsEnabled = true,
                BindingContext = this
            };

            // Visible only while IsBusy is true, with the page as binding context;
            // RetrieveDeviceSettingsList clears IsBusy in a finally block, so the spinner hides
            // after each request even when it throws.
            _activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            _layout.Children.Add(_activityIndicator);

            _listView = new SetDeviceListView();
            _listView.SeparatorVisibility =  SeparatorVisibility.Default;
            _listView.SeparatorColor = Color.FromHex(Colors.PrimaryColor);
            _listView.ItemsSource = _listSource;
            _listView.IsPullToRefreshEnabled = true;
            // Pull-to-refresh both empties the list through this handler and reloads it through
            // the RefreshCommand below.
            _listView.Refreshing += _listView_Refreshing;
            _listView.RefreshCommand = new Command(() =>
                   {
                       RefreshList();
                   });
            _listView.ItemTapped += (s, e) =>
                   {
                       if (e.Item == null) return;
                       ((ListView)s).SelectedItem = null;
                   };


            _layout.Children.Add(_listView);

            //layout externo trasparente ha lo scopo di fare visualizzare il background_image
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

            Disappearing += SetDevicePage_Disappearing;
            // IsCompleted is also true for a faulted or canceled task, so this first load runs
            // whether or not the connection started; a failed load then shows the connection error
            // alert from RefreshList.
            _signalRClient.Start().ContinueWith((task) =>
            {
                if (task.IsCompleted)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        
                        RefreshList();

                    });
                }
            });
            //this poll for connection
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
               // Every 5 seconds, while the client is disconnected, the page tries to start it
               // again. Once another device page has replaced this one, its client is stopped and
               // the timer ends.
               if (NavigationController.SetDevicePage != this)
               {
                   _signalRClient.Stop();
                   return false;
               }
               // A start is tried only while the static connection flag is false, at most once per
               // tick.
               if (!SignalRClient.IsConnected)
                _signalRClient.Start().ContinueWith((task) =>
                {
                    // The counter starts at 6 and drops by one per faulted start: 6, 5, 4, 3, 2,
                    // 1, 0, so the seventh fault in a row sees 0 and shows the delay alert. Later
                    // faults push it below 0 and show none, and any start that does not fault
                    // resets it to 6.
                    if(task.IsFaulted)
                     {
                        if (_signalRRetry == 0)    
                           {
                               Device.BeginInvokeOnMainThread(() =>
                               {
                                   AlertHelper.DelayAlert(this);

                               });
                           }

                        _signalRRetry -= 1; 
                     }
                     else
                     _signalRRetry = 6;
                });
              return true;
              });

              // Each server push reloads the whole list on the UI thread. Only the page of the mode
              // now shown reloads, since every page fills the one shared list.
              _signalRClient.OnMessageReceived += () =>
                   {

                       Device.BeginInvokeOnMainThread(() =>
                       {
                           if (NavigationController.SetDevicePage == this)
                               RefreshList();

                       });
                   };
        }

        void _listView_Refreshing(object sender, EventArgs e)
        {
            _listSource.Clear();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Leaving the page empties the shared list, so the next page that shows it starts blank
        /// until its own load arrives.
        /// </summary>
        private void SetDevicePage_Disappearing(object sender, EventArgs e)
        {
            _listSource.Clear(); 
        }

        /// <summary>
        /// async void, so callers do not await it; it sets the list's refresh indicator, loads the
        /// settings for the current mode and ends the indicator whether or not the result is null.
        /// </summary>
        private async void RefreshList()
        {
            _listView.IsRefreshing = true;


            // EngineLock, Service, ParkingProtection and Privacy map to commands 1, 2, 5 and 6;
            // any other mode leaves CommandId at its last value.
            switch (SetDeviceMode)
            {
                case NavigationController.SetDeviceMode.EngineLock:
                    CommandId = 1;
                    break;

                case NavigationController.SetDeviceMode.Service:
                    CommandId = 2;
                    break;

                case NavigationController.SetDeviceMode.ParkingProtection:
                    CommandId  = 5;
                    break;

                case NavigationController.SetDeviceMode.Privacy:
                    CommandId  = 6;
                    break;
            }


            // Several refreshes can overlap, from a push, pull-to-refresh or the first load. Each
            // one clears the list once its response is here, so only the last one's items stay.
            var res = await RetrieveDeviceSettingsList(CommandId);
            _listSource.Clear();

            // A null response or a null list counts as a connection failure: the list stays empty
            // and the connection error alert is shown.
            if (res != null && res.DeviceSettingsResultList != null)
            {
                foreach (var device in res.DeviceSettingsResultList)
                {
                    // For Privacy (command 6), devices reporting status 1 are marked enabled with
                    // icon type 19 before conversion; every other device is added as received.
                    if (CommandId == 6 && device.DeviceStatus == 1)
                    {
                        device.Enabled = true;
                        device.IconType = "19";
                    }

                    _listSource.Add(SetDeviceItem.CreateFromDeviceSettings(device));
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertHelper.ConnectionErrorAlert(this);
                });
            }

            _listView.EndRefresh();



       }
        /// <summary>
        /// Empty or whitespace text restores the shared collection itself; other text narrows it to
        /// items whose IconText or LicensePlate contains the text, ignoring case, so filter "ab"
        /// matches plate "AB123".
        /// </summary>
        internal void FilterLocations(string filter)
        {
            IsSearching = true;
            if (string.IsNullOrWhiteSpace(filter))
            {
                _listView.ItemsSource = _listSource;
                
            }
            else
            {
                // A deferred LINQ query over the shared collection, not a copy, so it is evaluated
                // when the list view enumerates it.
                _listView.ItemsSource = _listSource.Where(x =>
                x.IconText.ToLower().Contains(filter.ToLower()) ||
                x.LicensePlate.ToLower().Contains(filter.ToLower()));
                
            }

            _listView.EndRefresh();
            IsSearching = false;
        }
        /// <summary>
        /// Returns null when the service returns null; any exception passes to the caller after
        /// IsBusy is reset.
        /// </summary>
        async Task<DeviceSettingsList> RetrieveDeviceSettingsList(int requestCommand)
        {
            DeviceSettingsList result = null;

            try
            {
                IsBusy = true;

                var settingsResult = await Services.Business.MideTec.DeviceSettingsList(requestCommand);
                if (settingsResult != null)
                {
                    result = settingsResult;
                }
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }

        public void SetListVisibility()
        {
            _listView.IsVisible = !_listView.IsVisible;
        }
        /// <summary>
        ///      //il colore del testo del searchbar
        ///      dipende dal sistema operativo
        /// </summary>
        private Color SetColor(string device)
        {
            // The device argument is not read; the platform comes from Device.RuntimePlatform, and
            // platforms other than iOS and Android keep white.
            Color deviceColor = Color.White;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    deviceColor = Color.FromHex(Colors.LabelTextColor);
                    break;
                case Device.Android:
                    deviceColor = Color.White;
                    break;
            }

            return deviceColor;

        }


    }

}
