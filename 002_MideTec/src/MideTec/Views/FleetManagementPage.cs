/*
 * Shows one shared map of a fleet and switches among three modes held in FleetMode: every
 * vehicle's last position, a live route of one vehicle over the last two hours, and a route over a
 * chosen interval of up to 24 hours. Refresh is the single dispatcher. Appearing, the zoom-out
 * button, the interval dialog and countdown refreshes first set the mode, dates and flags, then
 * call Refresh, which picks RetrieveVehiclesList or RetrieveVehicleRoute. Both fetch methods are
 * async void and share the _isRetrieving flag, so only one runs at a time; each resets the map,
 * toolbar items and overlays for its mode. In live tracking each RefreshCountdown(true) call
 * lowers a counter, and once it passes zero the route is fetched again and the counter goes back
 * to 60.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using DorteTia.Mobile.Geo;
using DorteTia.Mobile.Model;
using Alrifen.Mobile.Model;
using Alrifen.InfoSmartCity.Common.Model.Integration;

using MideTec.Services.Business;

namespace MideTec.Views
{
    using App = DorteTia.Mobile.App;

	public class FleetManagementPage : ContentPage
	{
		/// <summary>
		/// Set by the caller and used as the state of the route's end pin, unless that position's
		/// IconType is "19".
		/// </summary>
		private VehiclePinPointState _vehicleState;
        /// <summary>
        /// Counts down toward a route refetch in live tracking: ResetCounter puts it at 60, and
        /// RefreshCountdown lowers it by one per call and refetches once it goes below zero.
        /// </summary>
        public int CountdownValue { get; set; }
        private OriginCaller _originCaller;
        /// <summary>
        /// Loaded once when the type is first used and shared by every instance; its Token is sent
        /// with each route request.
        /// </summary>
        private static UserProfile _user = Services.Business.MideTec.GetUserProfile();
		private int _vehicleId = 0;
        private bool _doCenterRegion = false;
        /// <summary>
        /// Guard shared by both fetch methods: it is set at the start of a fetch and cleared in
        /// that fetch's finally block, and Refresh also clears it.
        /// </summary>
        private bool _isRetrieving = false;
        private FleetMode _fleetMode = FleetMode.Default;
        private AbsoluteLayout _layout;
        private Button _btnSelectMapType;
        private CustomIntervalDialog _intervalDialog = null;
        private Button _zoomOutButton;
        /// <summary>
        /// Lets OnAppearing size the map from the content only on the first appearance.
        /// </summary>
        private bool _initialized = false;
        private ToolbarItem _itemVehiclesList;
        private ToolbarItem _itemSelectInterval;
        private Frame _countdownFrame;
        private Label _countdownLabel;
        /// <summary>
        /// Route window sent to the server: the last two hours in live tracking, the dialog's range
        /// in history tracking, and default(DateTime) after Clear.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Last orientation reported by App.OnOrientationChanged. It starts as Vertical, the enum's
        /// default, so OnSizeAllocated takes the vertical branch until the event fires.
        /// </summary>
        private StackOrientation _orientation;
        private string _dateTimeFormat;
        private ActivityIndicator _busyIndicator;

        private FleetManagementPage() {
			Title = global::Resources.MideTecResources.RATitle;
			// App.Map is one static map view, and it must exist before GetContent adds it to this
			// page's layout.
			if (App.Map == null)
				App.InitializeMapView();
			
			StackLayout sl = new StackLayout();
			// GetContent assigns _layout, so it has to run before the zoom-out button is overlaid
			// on that layout below.
			sl.Children.Add(GetContent());
			Content = sl;
			Appearing += FleetManagementPage_Appearing;
			Disappearing += FleetManagementPage_Disappearing;
            // This button is placed on the layout once here and afterwards only shown or hidden
            // through IsVisible, unlike the countdown and map type overlays, which are added and
            // removed.
            this._zoomOutButton = new Button()
            {
                WidthRequest = 120,
                FontSize = 15,
                Text = global::Resources.MideTecResources.FleetStr,
                TextColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Xamarin.Forms.Color.White,
                BorderColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                BorderWidth = 1,
                HeightRequest = SetHeightRequest(Device.RuntimePlatform)
            };
            this._zoomOutButton.Clicked += ZoomOutButton_Clicked;
            Alrifen.Mobile.App.OverlapView(
                this._layout,
                this._zoomOutButton,
                App.AbsoluteLayoutPosition.BottomLeft
            );

            this._countdownLabel = new Label
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 50,
                HeightRequest = 30,
                Text = "0",
                FontSize = 20
            };
            // Built once here, but only put on the layout by AddCountdownLabel during live
            // tracking.
            this._countdownFrame = new Frame
            {
                Padding = 1,
                Content = this._countdownLabel,
                BackgroundColor = Color.White,
                BorderColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HasShadow = false
            };
            this._dateTimeFormat = global::Resources.MideTecResources.DateTimeFormat;
		}

		/// <summary>
		/// Clears the map and overlays and closes any interval dialog. From either tracking mode it
		/// then returns to the fleet overview; in Default mode the map is only cleared.
		/// </summary>
		void ZoomOutButton_Clicked(object sender, EventArgs e)
		{
			App.Map.Clear();
			RemoveZoomOutButton();
            RemoveCountdownLabel();            
            CloseIntervalDialog();

            switch (FleetMode)
            {
                case FleetMode.RealtimeTracking:
                case FleetMode.HistoryTracking:
                    FleetMode = FleetMode.Default;
                    Refresh();
                    break;
                default:
                    // Do nothing...
                    break;
            }
        }

        public void StandByEnabler(bool enabled)
        {
            // The platform's ISupportStandBy implementation is resolved through DependencyService
            // on every call; live tracking passes true, while the other modes and Disappearing
            // pass false.
            DependencyService.Get<ISupportStandBy>().EnableStandBy(enabled);
        }

		public int VehicleId
		{
			get { return this._vehicleId; }
			set { this._vehicleId = value; }
		}

		public VehiclePinPointState VehicleState
		{
			get { return this._vehicleState; }
			set { this._vehicleState = value; }
		}

        public bool DoCenterRegion
        {
            get { return this._doCenterRegion; }
            set { this._doCenterRegion = value; }
        }

		public FleetMode FleetMode
		{
			get { return this._fleetMode; }
			set { this._fleetMode = value; }
		}

        public OriginCaller OriginCaller
        {
            get { return this._originCaller; }
            set { this._originCaller = value; }
        }

        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {            
            // The counter is reset before Refresh, so a live tracking view starts from 60 rather
            // than from a value left by an earlier visit.
            this.ResetCounter();
            this.Refresh();

            if (!this._initialized)
            {
                // The shared map is sized once from the content's size at first appearance; later
                // size changes go through OnSizeAllocated.
                App.Map.SetSize(Content.Width, Content.Height);
                this._initialized = true;
            }

            // Removing the handler before adding it keeps a single subscription when the page
            // appears again; Disappearing removes it as well.
            App.OnOrientationChanged -= OnMapOrientationChanged;
            App.OnOrientationChanged += OnMapOrientationChanged;
            base.OnAppearing();
        }
        
        /// <summary>
        /// Runs the same steps as ZoomOutButton_Clicked, and derived pages can call it.
        /// </summary>
        protected void ZoomOut()
        {
            App.Map.Clear();

            this.RemoveZoomOutButton();
            this.RemoveCountdownLabel();            
            this.CloseIntervalDialog();

            switch (this.FleetMode)
            {
                case FleetMode.RealtimeTracking:
                case FleetMode.HistoryTracking:
                    this.FleetMode = FleetMode.Default;
                    this.Refresh();
                    break;
                default:
                    // Do nothing...
                    break;
            }
        }

        public FleetManagementPage(FleetMode mode = FleetMode.Default) : this() {
        }        

		protected override bool OnBackButtonPressed()
		{
			// NavigationController.NavigateBack is asked first, and only when it returns false
			// does the base class handle the back press.
			return NavigationController.NavigateBack(this) || base.OnBackButtonPressed();
		}

		void FleetManagementPage_Appearing(object sender, EventArgs e)
		{

		}

		internal void Clear() {
			App.Map.Clear();
			// A new tracking view asks for the server's default window, as the first one does.
			_startDate = _endDate = default(DateTime);
		}
		
		void FleetManagementPage_Disappearing(object sender, EventArgs e)
		{
			// Undoes the subscription made in OnAppearing and leaves no interval dialog or standby
			// request active while the page is hidden.
			App.OnOrientationChanged -= OnMapOrientationChanged;
            this.CloseIntervalDialog();
            this.StandByEnabler(false);
		}

		internal void Refresh()
		{
            // Clearing the guard here lets the fetch chosen below start even if an earlier fetch
            // is still awaiting its server call.
            this._isRetrieving = false;

            switch (this.FleetMode)
            {
                case FleetMode.RealtimeTracking:
                    // Live tracking always asks for the two hours up to now; called at 14:00, it
                    // requests 12:00 to 14:00.
                    this._startDate = DateTime.Now.AddHours(-2);
                    this._endDate = DateTime.Now;
                    this.AddZoomOutButton();
                    this.SetMapTitle();
					this.RetrieveVehicleRoute();
                    this.StandByEnabler(true);
                    break;
                // History tracking keeps the dates that the interval dialog stored.
                case FleetMode.HistoryTracking:
                    this.RemoveMapTitle();
					this.RetrieveVehicleRoute();
                    this.AddZoomOutButton();
                    this.RemoveCountdownLabel();
                    this.StandByEnabler(false);
                    break;
                case FleetMode.Default:
					this.RemoveMapTitle();
					this.RetrieveVehiclesList();
                    this.RemoveZoomOutButton();
                    this.RemoveCountdownLabel();
                    this.StandByEnabler(false);
                    break;
            }
		}

        private void SetMapTitle()
        {
            // The title comes from the cached fleet list; if no vehicle there matches VehicleId,
            // the title stays as it was.
            FleetList fl = MideTec.Services.Business.MideTec.GetCachedFleetList();
            Vehicle v = fl.Fleet.FirstOrDefault(_v => _v.VehicleId == VehicleId);
            if (v != null)
                Title = global::Resources.MideTecResources.TrackingStr + " - " + v.LicensePlate;
        }

        private void RemoveMapTitle()
        {
            Title = global::Resources.MideTecResources.AppTitle;
        }

		/// <summary>
		/// Builds the absolute layout in which the shared map and the busy indicator each fill the
		/// whole area; the buttons, countdown and dialog are later overlaid on top of it.
		/// </summary>
		private AbsoluteLayout GetContent() {
            this._btnSelectMapType = new Button
            {
                FontSize = 15,
                Text = " " + global::Resources.MideTecResources.SatString + " ",
                TextColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Xamarin.Forms.Color.White,
                BorderColor = Xamarin.Forms.Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor),
                BorderWidth = 1
            };
            this._btnSelectMapType.Clicked += (s, e) =>
            {                
                ChangeMapType();
            };
            this._btnSelectMapType.HeightRequest = SetHeightRequest(Device.RuntimePlatform);
            this._busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 1,
                Color = Color.Gray,
                IsVisible = false
            };

            this._layout = new AbsoluteLayout              
			{
                VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand 
			};
            
            App.Map.IsShowingUser = false;
		    App.Map.VerticalOptions = LayoutOptions.FillAndExpand;
		    App.Map.HorizontalOptions = LayoutOptions.FillAndExpand;
			
            this._layout.Children.Add(App.Map);
		    AbsoluteLayout.SetLayoutFlags(
                App.Map,
                AbsoluteLayoutFlags.All
			);
		    AbsoluteLayout.SetLayoutBounds(
                App.Map,
                // This is a size proportional parameter because AbsoluteLayoutFlags = All.
			    new Xamarin.Forms.Rectangle(
                    0d,
                    0d,
                    1d,
                    1d)
			);

            this._layout.Children.Add(this._busyIndicator);
            AbsoluteLayout.SetLayoutFlags(
                this._busyIndicator,
                AbsoluteLayoutFlags.All
            );
            AbsoluteLayout.SetLayoutBounds(
                this._busyIndicator,
                // This is a size proportional parameter because AbsoluteLayoutFlags = All.
                new Xamarin.Forms.Rectangle(
                    0d,
                    0d,
                    1d,
                    1d)
            );

            return this._layout;
		}

        /// <summary>
        /// Toggles only between Street and Hybrid, and the button text names the type a tap will
        /// switch to; any other map type is left unchanged.
        /// </summary>
        private void ChangeMapType()
		{
			switch (App.Map.MapType)
			{
				case Xamarin.Forms.Maps.MapType.Street:
                    this._btnSelectMapType.Text = " " + global::Resources.MideTecResources.MapString + " ";
					App.Map.MapType = Xamarin.Forms.Maps.MapType.Hybrid;
					break;
				case Xamarin.Forms.Maps.MapType.Hybrid:
                    this._btnSelectMapType.Text = " " + global::Resources.MideTecResources.SatString + " ";
					App.Map.MapType = Xamarin.Forms.Maps.MapType.Street;
					break;
			}
		}

        private void OnMapOrientationChanged(StackOrientation orientation, EventArgs e) {
            this._orientation = orientation;
        }

        /// <summary>
        /// The map's width always follows the page. In horizontal orientation the layout is made 30
        /// units shorter than the page; otherwise the map takes the full height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            App.Map.WidthRequest = width;

            if (this._orientation == StackOrientation.Horizontal) {
                this._layout.HeightRequest = height - 30;
            }
            else
                App.Map.HeightRequest = height;
        }
        
		private void AddZoomOutButton()
		{
            this._zoomOutButton.IsVisible = true;
        }

        private void RemoveZoomOutButton()
        {
            this._zoomOutButton.IsVisible = false;
        }       
        
        private void AddCountdownLabel()
		{
			// The Contains checks let these helpers be called repeatedly without adding a view
			// twice or removing one that is absent.
			if (!this._layout.Children.Contains(this._countdownFrame))
				Alrifen.Mobile.App.OverlapView(this._layout, this._countdownFrame, App.AbsoluteLayoutPosition.TopLeft);
		}
		
		private void RemoveCountdownLabel()
		{
			if (this._layout.Children.Contains(this._countdownFrame))
				this._layout.Children.Remove(this._countdownFrame);
		}

		private void AddMapTypeButton()
		{
			if (!this._layout.Children.Contains(this._btnSelectMapType))
				Alrifen.Mobile.App.OverlapView(this._layout, this._btnSelectMapType, App.AbsoluteLayoutPosition.TopRight);
		}
		
		private void RemoveMapTypeButton()
		{
			if (this._layout.Children.Contains(this._btnSelectMapType))
				this._layout.Children.Remove(this._btnSelectMapType);
		}
		
		/// <summary>
		/// Both overloads go to the same target; the ToolbarItem constructor takes an Action, so
		/// the toolbar uses the parameterless one.
		/// </summary>
		private void BtnVehiclesList_Clicked(object sender, EventArgs e)
		{
			RemoteAngelFleet.BaseNavigationController.NavigateTo("VEHICLESLISTTRACKING", new object[0]);
		}

		private void BtnVehiclesList_Clicked() {
			RemoteAngelFleet.BaseNavigationController.NavigateTo("VEHICLESLISTTRACKING", new object[0]);
		}

		/// <summary>
		/// Fetches every vehicle's last position and builds a pin for each. If the page is still in
		/// Default mode when the await returns, it replaces the map with clustered pins framed to
		/// fit them all. The mode is checked after the await, so a switch to tracking during the
		/// fetch is not overwritten by the overview.
		/// </summary>
		private async void RetrieveVehiclesList() {
            // One lock at a time
			if (this._isRetrieving) return;
            this._isRetrieving = true;
            this.ShowBusyIndicator();

            try
			{
                var vehiclePins = new Dictionary<Vehicle, Xamarin.Forms.Maps.Pin>();
                var pinpoints = new List<PinPoint>();
                var fleetList = await MideTec.Services.Business.MideTec.GetFleetListAsync();

                // The VehiclesList has been retrieved...
				foreach (var vehicle in fleetList.Fleet)
                {
                    var vp = new VehiclePinPoint
                    {
						LastUpdate = vehicle.PositionDate,
                        LicensePlate = vehicle.LicensePlate,
                        Driver = vehicle.Driver,
                        Model = vehicle.Model,
						State = vehicle.IconType == "19" ? VehiclePinPointState.Immediate : vehicle.Status == "V" ? VehiclePinPointState.Running : vehicle.Status == "R" ? VehiclePinPointState.Stopped : VehiclePinPointState.Parked,
                        VehicleId = vehicle.VehicleId,
                        Address = "...",
                        Id = vehicle.VehicleId.ToString()
                    };
                    vp.Pin = new Xamarin.Forms.Maps.Pin()
                    {
                        Type = Xamarin.Forms.Maps.PinType.Place,
                        Position = new Xamarin.Forms.Maps.Position(vehicle.Latitude, vehicle.Longitude),
                        Label = vp.GetTitle(),
                        Address = vp.GetSnippet()
                    };
                    
                    vehiclePins[vehicle] = vp.Pin;
                    pinpoints.Add(vp);
                }

                // Remove the default toolbar buttons...
                if (_itemSelectInterval != null && this.ToolbarItems.Contains(_itemSelectInterval))
                    this.ToolbarItems.Remove(_itemSelectInterval);
                if (this._itemVehiclesList != null && this.ToolbarItems.Contains(_itemVehiclesList))
                    this.ToolbarItems.Remove(_itemVehiclesList);
                
                // Add the special ones for this specific page...
                _itemVehiclesList = new ToolbarItem(global::Resources.MideTecResources.VehiclesListStr, "ic_vehicle_list.png", BtnVehiclesList_Clicked, ToolbarItemOrder.Default, 0);
                this.ToolbarItems.Add(_itemVehiclesList);

                this.AddMapTypeButton();

				if (this.FleetMode == FleetMode.Default)
				{					
					// Map refreshing is suspended while the map is cleared and refilled, and the
					// finally block resumes it.
					App.Map.SuspendRefresh();
					App.Map.Clear();
					App.Map.IsClusteringEnabled = true;
					App.Map.AddPins(pinpoints);

					double fmRadius;
					// Helpers.CalculateCenterAndRadius returns a center and, through out, a radius
					// that is read as miles when the span is built.
					Xamarin.Forms.Maps.Position fmCenter = Helpers.CalculateCenterAndRadius(new List<Xamarin.Forms.Maps.Position>(pinpoints.Select((pp) => pp.Pin.Position)), out fmRadius);
					App.Map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(fmCenter, Xamarin.Forms.Maps.Distance.FromMiles(fmRadius)));
				}
			}
			finally
			{				
				// This runs even when the fetch throws, so a failure does not leave the guard or
				// the busy indicator set.
				this._isRetrieving = false;
				App.Map.ResumeRefresh();
				this.HideBusyIndicator();
			}
		}

		/// <summary>
		/// This shares the _isRetrieving flag with RetrieveVehiclesList, so only one fetch of
		/// either kind runs at a time. A call made while another is in flight returns at once, and
		/// its onRetrieved callback is never invoked.
		/// </summary>
		private async void RetrieveVehicleRoute(Action onRetrieved = null) {
			// One lock at a time
			if (this._isRetrieving) return;
			_isRetrieving = true;
            this.ShowBusyIndicator();

			// Remove the default toolbar buttons...
            if (_itemVehiclesList != null && this.ToolbarItems.Contains(_itemVehiclesList))
                this.ToolbarItems.Remove(_itemVehiclesList);
            
            // The interval button is added only when it is absent, so repeated route fetches keep
            // a single instance.
            if (_itemSelectInterval == null || !this.ToolbarItems.Contains(_itemSelectInterval)) {
                _itemSelectInterval = new ToolbarItem(global::Resources.MideTecResources.SelectIntervalStr, "ic_interval_dialog.png", BtnSelectInterval_Clicked, ToolbarItemOrder.Default, 0);
                this.ToolbarItems.Add(_itemSelectInterval);
            }
            
            this.AddMapTypeButton();

            try {
                GetVehicleRouteRequest request = new GetVehicleRouteRequest { 
						VehicleId = this.VehicleId, 
						StartDate = _startDate, 
						EndDate = _endDate,
						Token = _user.Token };
				// A null route is treated as a connection failure: an alert is posted to the main
				// thread and nothing on the map changes.
				VehicleRoute route = await MideTec.Services.Business.MideTec.GetVehicleRouteAsync(request);
				if (route == null) {
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
						AlertHelper.ConnectionErrorAlert(this);
					});
					return;
				}
				// While this alert waits for an answer, the finally block has not run yet, so
				// _isRetrieving stays set and other fetches are dropped until the user responds.
				if (route.VehiclePositionsList.Count == 0) {
					// Ask user to change search Interval
					bool result = await DisplayAlert(
						global::Resources.MideTecResources.WarningTitle,
						global::Resources.MideTecResources.NoDataInInterval,
						global::Resources.MideTecResources.ChangeInterval,
						global::Resources.MideTecResources.CancelString);
					if (result)
					{
						this.BtnSelectInterval_Clicked();
					}
					return;
				}
                
                // Stopover entries are left out of the drawn line, and the assignment converts the
                // array of points to a Shape.
                Shape routeShape = route.VehiclePositionsList
                    .Where((vp) => !vp.IsStopover)
                    .Select((vp) => new DorteTia.Mobile.Model.Point(vp.Latitude, vp.Longitude))
                    .ToArray();
				routeShape.IsOpen = true;

				// Add Pins...    
                var routePins = new List<PinPoint>();
                if (route.VehiclePositionsList.Count > 0) {
                    // Add Start and/or End route pins...
                    if (route.VehiclePositionsList.Any((vp) => !vp.IsStopover)) {
                        // The start pin goes at the last non-stopover entry and the end pin at the
                        // first, so which one marks the earlier fix depends on the order in which
                        // the server returns positions.
                        VehiclePosition lastPosition = route.VehiclePositionsList.Where((vp) => !vp.IsStopover).Last();
                        VehiclePosition firstPosition = route.VehiclePositionsList.Where((vp) => !vp.IsStopover).First();
                        Xamarin.Forms.Maps.Position routeStartPosition = new Xamarin.Forms.Maps.Position(lastPosition.Latitude, lastPosition.Longitude);
                        Xamarin.Forms.Maps.Position routeEndPosition = new Xamarin.Forms.Maps.Position(firstPosition.Latitude, firstPosition.Longitude);

                        routePins.Add(new StartRoutePinPoint
                        {
                            VehicleId = this.VehicleId,
                            PositionDate = lastPosition.PositionDate,
                            Speed = lastPosition.Speed,
                            Pin = new Xamarin.Forms.Maps.Pin()
						    {
							    Label = "",
							    Position = routeStartPosition
						    }
                        });

                        // The end pin takes Immediate when that position's IconType is "19";
                        // otherwise it takes the VehicleState set on the page.
                        routePins.Add(new EndRoutePinPoint
                        {
                            VehicleId = this.VehicleId,
                            PositionDate = firstPosition.PositionDate,
                            Speed = firstPosition.Speed,
                            State = firstPosition.IconType == "19" ? VehiclePinPointState.Immediate : this.VehicleState,
                            Pin = new Xamarin.Forms.Maps.Pin()
						    {
							    Label = "",
							    Position = routeEndPosition
						    }
                        });
                    }

                    // Add Stopover route pins...
                    if (route.VehiclePositionsList.Any((vp) => vp.IsStopover)) {
                        IEnumerable<VehiclePosition> stopovers = route.VehiclePositionsList.Where((vp) => vp.IsStopover);
                        foreach (VehiclePosition pp in stopovers)
                        {
                            routePins.Add(new StopoverPinPoint
                            {
                                VehicleId = this.VehicleId,
                                Duration = (pp.StopoverEndDate - pp.StopoverStartDate).ToString("g"),
                                StartDate = pp.StopoverStartDate,
                                EndDate = pp.StopoverEndDate, 
                                Pin = new Xamarin.Forms.Maps.Pin()
						        {
							        Label = "",
							        Position = new Xamarin.Forms.Maps.Position(pp.Latitude, pp.Longitude)
						        }
                            });
                        }
                    }
                }

				// The fetched route replaces the map contents only when HasFlag finds the
				// HistoryTracking bits in the current mode; otherwise nothing is drawn.
				if (this.FleetMode.HasFlag(FleetMode.HistoryTracking)) {
                    App.Map.SuspendRefresh();
					App.Map.PinPoints.Clear();
					App.Map.Pins.Clear();
                    App.Map.Shapes.Clear();
                    if (routeShape != null) App.Map.AddShape(routeShape);
                    App.Map.AddPins(routePins);                    
                    // Clustering is switched off so each route pin shows on its own, whereas the
                    // fleet overview switches it on.
                    App.Map.IsClusteringEnabled = false;

				    if (this.DoCenterRegion) {
                        // Outside live tracking the flag is cleared, so the route is framed once
                        // and later refreshes keep the user's pan and zoom; live tracking keeps
                        // the flag and reframes on each fetch.
                        if (this.FleetMode != FleetMode.RealtimeTracking)
                            this.DoCenterRegion = false;
                        
                        double rmRadius;
                        // Framing uses every position, stopovers included, unlike the drawn line.
                        Xamarin.Forms.Maps.Position rmCenter = Helpers.CalculateCenterAndRadius(new List<Xamarin.Forms.Maps.Position>(route.VehiclePositionsList.Select((pp) => new Xamarin.Forms.Maps.Position(pp.Latitude, pp.Longitude))), out rmRadius);
						App.Map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(rmCenter, Xamarin.Forms.Maps.Distance.FromMiles(rmRadius)));
					}
				}
            }
			finally
			{
				// Because these steps sit in finally, onRetrieved also runs after a null, empty or
				// failed fetch, so the countdown restarts in those cases too.
				_isRetrieving = false;
				this.HideBusyIndicator();
                // The countdown overlay appears only after a live fetch has finished.
                if (this.FleetMode == FleetMode.RealtimeTracking)
                    this.AddCountdownLabel();
                App.Map.ResumeRefresh();

                // Reset timer every time fresh data are retrieved from server...
                if (onRetrieved != null)
                    onRetrieved();
			}
		}
		
		private void BtnSelectInterval_Clicked()
		{            
            // Only one dialog exists at a time, and while _intervalDialog is set, further taps do
            // nothing. The dialog's range starts as the last two hours.
            if (this._intervalDialog == null) {
                this._intervalDialog = new CustomIntervalDialog(
                    DateTime.Now.AddHours(-2),
                    DateTime.Now,
                    global::Resources.MideTecResources.DateFormat);
                this._intervalDialog.OnButtonClicked += IntervalButtonClicked;
                Alrifen.Mobile.App.OverlapView(
                    this._layout,
                    this._intervalDialog,
                    App.AbsoluteLayoutPosition.Full);
            }
		}
		
		private void IntervalButtonClicked(object sender, Alrifen.Dialogs.IntervalDialogEventArgs args)
		{
			// PickerOpened is set first because CloseIntervalDialog only removes a dialog whose
			// PickerOpened is true.
			this._intervalDialog.PickerOpened = true;
			
			// Targets other than "SET" and "CANCEL" are ignored.
			if(args.Target == "SET")
			{
                this._startDate = args.StartDate;
                this._endDate = args.EndDate;
                
				var totalTime = (this._endDate - this._startDate).TotalHours;
				// Ranges of up to 24 hours are accepted. For example, 08:00 to 09:00 the next day
				// is 25 hours, so the wrong-interval alert is shown and the dialog stays open.
				if (totalTime <= 24)
				{
                    // Setting DoCenterRegion makes the route fetch started by Refresh frame the
                    // new route once.
                    this.DoCenterRegion = true;
                    this.FleetMode = FleetMode.HistoryTracking;
                    this.Refresh();
                    this.CloseIntervalDialog();
                }
				else
				{
					AlertHelper.WrongIntervalAlert(this);
				}
			}
			
			else if(args.Target == "CANCEL")
			{
                this.CloseIntervalDialog();
            }
        }
        private void CloseIntervalDialog()
		{
            // A dialog whose PickerOpened is false is left in place, and _intervalDialog stays
            // set.
            if (this._intervalDialog != null) {
                if (this._intervalDialog.PickerOpened) {
                    this._intervalDialog.PickerOpened = false;
                    this._layout.Children.Remove(this._intervalDialog);
                    this._intervalDialog = null;
                }
            }            
		}

        internal void RefreshCountdown(bool doDecrement)
		{
            // The >= 0 guard keeps the value from falling below -1 while a fetch is in flight.
            // Calls made during that time keep re-requesting, and the _isRetrieving flag drops
            // them.
            if (doDecrement && CountdownValue >= 0)
                CountdownValue--;
                   
            // Traced from 60: sixty decrementing calls bring the value to 0, which is still shown.
            // The next call makes it -1, and from then on every call asks for the last two hours
            // until the fetch's callback sets it back to 60.
            if (CountdownValue >= 0)
                this._countdownLabel.Text = CountdownValue.ToString();
            else
            {                
                _startDate = DateTime.Now.AddHours(-2);
                _endDate = DateTime.Now;
                RefreshVehicleRoute();
            }
		}

        internal void RefreshVehicleRoute()
        {
            // Forces a reframe and passes a callback that restarts the counter at 60 and shows it
            // once the fetch finishes.
            this.DoCenterRegion = true;
            this.RetrieveVehicleRoute(() => 
                this._countdownLabel.Text = this.ResetCounter().ToString());
        }

        private int ResetCounter()
        {
			// Assigns 60 and returns it, so callers can show the new value directly.
			return (CountdownValue = 60);
        }

        protected void ShowBusyIndicator() {

            // The changes are queued on the main thread so this can be called from any thread;
            // disabling Content blocks input on the page while a fetch runs.
            Device.BeginInvokeOnMainThread( ( ) =>
            {
                this.Content.IsEnabled = false;
                this._busyIndicator.IsVisible = true;
                this._busyIndicator.IsRunning = true;
                this._busyIndicator.IsEnabled = true;
                this.IsBusy = true;
            });
        }

        protected void HideBusyIndicator() {

            Device.BeginInvokeOnMainThread( ( ) =>
            {
                this.Content.IsEnabled = true;
                this._busyIndicator.IsVisible = false;
                this._busyIndicator.IsRunning = false;
                this._busyIndicator.IsEnabled = false;
                this.IsBusy = false;
            });
        }

        /// <summary>
        /// iOS gets 35 and Android gets 40; any other platform gets 0.
        /// </summary>
        private static int SetHeightRequest(string device)
        {
            int height = 0;

            switch (device)
            {
                case Device.iOS:
                    height = 35;
                    break;
                case Device.Android:
                    height = 40;
                    break;
            }

            return height;
        }        
    }
}
