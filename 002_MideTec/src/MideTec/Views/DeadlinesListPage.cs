/*
 * Shows a searchable, pull-to-refresh list of deadlines over a background image, sorted by
 * remaining days. The constructor starts a configuration fetch without awaiting it; once that
 * returns, the maintenance types and alert offsets go into static properties and the deadlines are
 * loaded. The list reloads on appearing only when the static ToRefresh flag is set. Search text
 * filters the rows already loaded, with no new request. Tapping a row sends a "DeadlineSelected"
 * notification with the item and this page's deadline state, and the toolbar button sets the
 * shared state to New before navigating.
 */
using System;
using System.Collections.Generic;
using RemoteAngelFleet;
using Xamarin.Forms;
using System.Threading.Tasks;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using MideTec.Resources.Colors;
using DorteTia.Mobile.Model;
using System.Linq;

namespace MideTec.Views
{
    public class DeadlinesListPage : ContentPage
    {
        #region PRIVATE_FIELDS
        private ToolbarItem _itemAddDeadline;
        private SearchBar _searchBar;
        private DeadlinesListView _listView;
        private Xamarin.Forms.Label _emptyListLabel;
        private StackLayout _layout;
        private Grid _gridLayout;
        private Frame _layoutFrame;
        /// <summary>
        /// RefreshList fills only this collection. FilterLocations points the list view either at
        /// it or at a filtered query over it.
        /// </summary>
        private SmartObservableCollection<DeadlineItem> _listSource = new SmartObservableCollection<DeadlineItem>();
        /// <summary>
        /// Sent with every tapped item. It stays Modify unless the DeadlineState property is set
        /// from outside.
        /// </summary>
        private NavigationController.DeadlineState _deadlineState = NavigationController.DeadlineState.Modify;
        #endregion

        #region PRIVATE_METHODS
        /// <summary>
        /// Changes the shared NavigationController state, not this page's _deadlineState.
        /// </summary>
        private void BtnAddDeadline_Clicked()
        {
            NavigationController.CurrentDeadlineState = NavigationController.DeadlineState.New;
            BaseNavigationController.NavigateTo("ADDDEADLINEDETAIL");
        }
        #endregion

        #region PROPERTIES
        public NavigationController.DeadlineState DeadlineState
        {
            get { return _deadlineState; }
            set { _deadlineState = value; }
        }
        #endregion

        #region PUBLIC_SUBSCRPTION
        #endregion

        #region EVENTS
        /// <summary>
        /// Pull-to-refresh empties the rows here. The reload comes from the RefreshCommand set in
        /// the constructor.
        /// </summary>
        private void _listView_Refreshing(object sender, EventArgs e)
        {
            _listSource.Clear();
        }
        #endregion


        #region CONSTRUCTOR
        public DeadlinesListPage()
        {
            Title = global::Resources.MideTecResources.DeadlinesStr;

            // Not awaited, so the constructor goes on building the controls while the request is
            // in flight.
            GetConfiguration();

            NavigationPage.SetHasNavigationBar(this, true);

            if (_itemAddDeadline == null || !ToolbarItems.Contains(_itemAddDeadline))
            {
                _itemAddDeadline = new ToolbarItem(global::Resources.MideTecResources.SelectIntervalStr, "ic_add_circle_outline.png", () => BtnAddDeadline_Clicked());
                ToolbarItems.Add(_itemAddDeadline);
            }

            _gridLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _layout = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Xamarin.Forms.Color.White,
                Opacity = 1,
            };

            var backgroundImage = new Image
            {
                Source = ImageSource.FromFile("sfondo_ra_fleet_app_quadrato.png"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };

            // Added before the frame, so the frame added last is drawn over it in the same grid
            // cell.
            _gridLayout.Children.Add(backgroundImage);

            _searchBar = new SearchBar
            {
                HeightRequest = 50,
                Placeholder = global::Resources.MideTecResources.GenericSearchStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SetColor(Device.RuntimePlatform),
                BackgroundColor = Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                Opacity = 1,
                PlaceholderColor = SetColor(Device.RuntimePlatform),
            };
            // Both events run the same in-memory filter, so every keystroke re-filters the loaded
            // rows.
            _searchBar.TextChanged += (sender, e) => FilterLocations(_searchBar.Text);
            _searchBar.SearchButtonPressed += (sender, e) => FilterLocations(_searchBar.Text);
            _layout.Children.Add(_searchBar);

            _listView = new DeadlinesListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                ItemsSource = _listSource,
                IsPullToRefreshEnabled = true,
            };
            _listView.Refreshing += _listView_Refreshing;
            _listView.RefreshCommand = new Command(() => RefreshList());
            // The item comes from SelectedItem. Clearing the selection afterwards removes the row
            // highlight.
            _listView.ItemTapped += (s, e) =>
            {
                if (e.Item == null)
                    return;

                BaseNavigationController.Notify("DeadlineSelected", ((ListView)s).SelectedItem as DeadlineItem, _deadlineState);
                ((ListView)s).SelectedItem = null;
            };
            _layout.Children.Add(_listView);

            // The text is chosen once, here. If any user role has service code MAINTENANCE_PLUS,
            // the hint to add a maintenance or deadline is appended.
            _emptyListLabel = new Xamarin.Forms.Label()
            {
                Text = NavigationController.UserRoles.Where(x => x.ServiceCode == "MAINTENANCE_PLUS").FirstOrDefault() != null ? global::Resources.MideTecResources.EmptyDeadlineListStr + " " + global::Resources.MideTecResources.AddNewMaintenanceOrDeadline : global::Resources.MideTecResources.EmptyDeadlineListStr,
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            _layout.Children.Add(_emptyListLabel);

            // The transparent frame pads the content by 10 on every side, so the background image
            // shows around it.
            _layoutFrame = new Xamarin.Forms.Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(10, 10, 10, 10),
                Content = _layout
            };
            _gridLayout.Children.Add(_layoutFrame);
            Content = _gridLayout;
        }
        #endregion

        #region VARIABLES
        /// <summary>
        /// Static, so it is shared by every instance. GetAlertOffset reads it after
        /// GetConfiguration sets it.
        /// </summary>
        private static Alrifen.InfoSmartCity.Common.Model.Integration.Configuration configuration;
        public static List<GetMaintenanceType> MaintenanceTypesList { get; set; } = new List<GetMaintenanceType>();
        public static List<Alertoffset> AlertOffsetModel { get; set; } = new List<Alertoffset>();
        /// <summary>
        /// Passed to DeadlineItem.CreateFromDeadline as they are when each refresh runs.
        /// </summary>
        public float? actualKms { get; set; }
        public string model { get; set; }
        /// <summary>
        /// Read on appearing and cleared on disappearing, so one set causes at most one reload per
        /// visit.
        /// </summary>
        public static bool ToRefresh { get; set; } = false;
        #endregion

        #region LIFECYCLE
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override void OnAppearing()
        {
            if (ToRefresh)
                RefreshList();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ToRefresh = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Fetches the configuration a second time and stores its maintenance list for building
        /// rows, then loads the deadlines.
        /// </summary>
        private async void GetMaintenancesIcon()
        {
            Configuration configuration = await RetrieveConfiguration();
            MaintenanceTypesList = configuration.MaintenanceList;
            RefreshList();
        }

        /// <summary>
        /// Three outcomes: items are shown sorted, an empty list shows the empty label, and null,
        /// which a failed request gives, shows a connection alert.
        /// </summary>
        private async void RefreshList()
        {
            // Rows are first built here unsorted and copied into _listSource only after ordering.
            SmartObservableCollection<DeadlineItem> unorderedListSource = new SmartObservableCollection<DeadlineItem>();
            _listView.IsRefreshing = true;
            List<Deadline> deadlinesList = await RetrieveDeadlinesList();
            // Cleared once the reply is here, so overlapping refreshes do not both add their rows.
            _listSource.Clear();
            if (deadlinesList != null && deadlinesList.Count > 0)
            {
                _listView.IsVisible = true;
                _emptyListLabel.IsVisible = false;
                foreach (var deadline in deadlinesList)
                {
                    // Each row is built from the deadline plus the current model, actualKms and
                    // maintenance types.
                    unorderedListSource.Add(DeadlineItem.CreateFromDeadline(deadline, model, actualKms, MaintenanceTypesList));
                }
                // AddRange adds the sorted rows to the bound collection in one call.
                _listSource.AddRange(getOrderedDeadlinesList(unorderedListSource));
            }
            else if (deadlinesList != null && deadlinesList.Count == 0)
            {
                // The list is hidden so that only the empty label shows.
                IsBusy = false;
                _listView.IsVisible = false;
                _emptyListLabel.IsVisible = true;
            }
            else
            {
                // The connection alert is raised on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertHelper.ConnectionErrorAlert(this);
                });
            }
            // Runs on every outcome, so the pull-to-refresh spinner always stops.
            _listView.IsRefreshing = false;

        }

        /// <summary>
        /// Sorts ascending by GiorniRestanti with a stable OrderBy. For example, values 5, -2, 10
        /// become -2, 5, 10, and equal values keep their fetch order.
        /// </summary>
        private SmartObservableCollection<DeadlineItem> getOrderedDeadlinesList(SmartObservableCollection<DeadlineItem> listSource)
        {
            SmartObservableCollection<DeadlineItem> orderedListSource = new SmartObservableCollection<DeadlineItem>();
            List<DeadlineItem> deadlineItemOrdered = listSource.OrderBy(x => x.GiorniRestanti).ToList();
            foreach (DeadlineItem item in deadlineItemOrdered)

            {
                orderedListSource.Add(item);
            }
            return orderedListSource;
        }
        #endregion



        #region TASKS
        /// <summary>
        /// The match is case-insensitive because both sides are lowered. For example, "OIL" matches
        /// a description "Oil change" or a note containing "oil". Empty or whitespace text restores
        /// the full collection.
        /// </summary>
        internal void FilterLocations(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                _listView.ItemsSource = _listSource;
            }
            else
            {
                // The query is lazy, so it is evaluated over _listSource each time the list view
                // enumerates it.
                _listView.ItemsSource = _listSource.Where(x => x.Descrizione.ToLower().Contains(filter.ToLower()) || x.Note.ToLower().Contains(filter.ToLower()));
            }
            // Stops any refresh spinner that is still showing after the source changes.
            _listView.EndRefresh();
        }
        /// <summary>
        /// Any exception gives null, which the caller reports as a connection error. IsBusy is
        /// cleared in all cases.
        /// </summary>
        private async Task<List<Deadline>> RetrieveDeadlinesList()
        {
            List<Deadline> deadlinesList = new List<Deadline>();
            try
            {
                IsBusy = true;
                deadlinesList = await MideTec.Services.Business.MideTec.GetDeadlinesList();
            }
            catch (Exception)
            {
                // The null result tells RefreshList to show the connection alert, not the empty
                // label.
                deadlinesList = null;
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
            return deadlinesList;
        }

        private async Task<Configuration> RetrieveConfiguration()
        {
            // Has no catch, so a failed fetch throws to the caller instead of returning this
            // default.
            Configuration configuration = new Configuration();
            try
            {
                IsBusy = true;
                configuration = await MideTec.Services.Business.MideTec.GetConfiguration();
            }
            finally
            {
                IsBusy = false;
            }
            return configuration;
        }
        #endregion

        #region Converter
        /// <summary>
        /// Returns LabelTextColor on iOS. Android and any other platform keep white.
        /// </summary>
        private Color SetColor(string device)
        {
            var themeColor = Xamarin.Forms.Color.White;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    {
                        themeColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.LabelTextColor);
                    }
                    break;
                case Device.Android:
                    {
                        themeColor = Color.White;
                    }
                    break;

            }
            return themeColor;
        }

        /// <summary>
        /// Sequence: fetch configuration, then GetMaintenancesIcon (which fetches it again and then
        /// loads the list), then copy the alert offsets from the first fetch. A failed fetch shows
        /// a connection alert instead.
        /// </summary>
        private async void GetConfiguration()
        {
            try
            {
                // An exception here is turned into null, so it takes the same path as a null
                // reply.
                configuration = await MideTec.Services.Business.MideTec.GetConfiguration();
            }
            catch (Exception)
            {
                configuration = null;
            }
            if (configuration == null)
            {
                // Shown directly and then returned, so neither the maintenance types nor the
                // deadlines are loaded.
                AlertHelper.ConnectionErrorAlert(this);
                return;
            }

            GetMaintenancesIcon();
            // Runs as soon as GetMaintenancesIcon reaches its first await. It uses the
            // configuration from the first fetch, not the second.
            GetAlertOffset();
        }

        private void GetAlertOffset()
        {
            // Replaces the static list shared by all instances.
            AlertOffsetModel = configuration.AlertoffsetList;
        }
        #endregion
    }

}
