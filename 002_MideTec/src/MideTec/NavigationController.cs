/*
 * Routes the app's navigation. OnCommand maps a target name to a page and shows it either inside
 * the navigation shell or as the main page; most pages are kept in static fields so one instance
 * is reused. OnEvent turns page events such as pin taps, list selections and timer ticks into
 * further NavigateTo calls. The constructor loads a script that supplies the menu commands,
 * filters them by the user's roles and starts a timer that raises TIMEREVENT on the main thread.
 * Several steps need a set order: selection events store the chosen vehicle or build the detail
 * page first, and the target case then reads that shared static state. CurrentNavigationState
 * records the last section entered and is compared on the next command to decide whether the new
 * page replaces the top one.
 */
using DorteTia.Mobile;
using DorteTia.Mobile.Model;
using DorteTia.Mobile.Threading;
using MideTec.Views;
using RemoteAngelFleet;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Alrifen.Mobile.Model;
using System.Threading.Tasks;
using System;
using DorteTia.Mobile.DataAccess;
using Plugin.Connectivity;

namespace MideTec
{
    /// <summary>
    /// Navigation hub derived from BaseNavigationController, with OnCommand and OnEvent as its
    /// overrides. Because the page fields are static, the page cache is shared by every instance.
    /// </summary>
    public class NavigationController : BaseNavigationController
    {

        #region Constants

        /// <summary>
        /// Navigation targets accepted by OnCommand. Any other target string reaches the default
        /// case and throws NotImplementedException.
        /// </summary>
        public const string ERRORPAGE = "ERRORPAGE";
        public const string CONSUMPTIONINPUT = "CONSUMPTIONINPUT";
        public const string FLEETMANAGEMENT = "FLEETMANAGEMENT";
        public const string VEHICLETRACKING = "VEHICLETRACKING";
        public const string REPORTS = "REPORTS";
        public const string VEHICLESLISTTRACKING = "VEHICLESLISTTRACKING";
        public const string VEHICLESLISTREPORT = "VEHICLESLISTREPORT";
        public const string VEHICLESLISTMAP = "VEHICLESLISTMAP";
        public const string CREDITSPAGE = "CREDITSPAGE";
        public const string HOMEPAGE = "HOMEPAGE";
        public const string SPLASHSCREEN = "SPLASHSCREEN";
        public const string LOGIN = "LOGIN";
        public const string LOGOUT = "LOGOUT";
        /// <summary>
        /// Event names matched in OnEvent. Their string values differ from the constant names, so
        /// code raising them must use these constants or the exact values; for example, a list item
        /// click arrives as "CustomListItemClickedEvent".
        /// </summary>
        public const string TIMEREVENT = "TimerEvent";
        public const string VEHICLESELECTEDEVENT = "CustomListItemClickedEvent";
        public const string VEHICLEMAINTENANCESSELECTEDEVENT = "VehicleMaintenancesSelected";
        public const string MAINTENANCESELECTEDEVENT = "MaintenanceSelected";
        public const string DEADLINESELECTEDEVENT = "DeadlineSelected";
        public const string VEHICLESLISTENGINELOCK = "VEHICLESLISTENGINELOCK";
        public const string VEHICLESLISTSERVICE= "VEHICLESLISTSERVICE";
        public const string PARKINGPROTECTION = "PARKING_PROTECTION";
        public const string PRIVACY = "PRIVACY";
        public const string VEHICLESMAINTENANCE = "VEHICLESMAINTENANCE";
        public const string VEHICLEMAINTENANCES = "VEHICLEMAINTENANCES";
        public const string ADDMAINTENANCEDETAIL = "ADDMAINTENANCEDETAIL";
        public const string MODIFYMAINTENANCEDETAIL = "MODIFYMAINTENANCEDETAIL";
        public const string SCHEDULED_EVENT = "SCHEDULED_EVENT";
        public const string ADDDEADLINEDETAIL = "ADDDEADLINEDETAIL";
        public const string MODIFYDEADLINEDETAIL = "MODIFYDEADLINEDETAIL";
        #endregion
        #region Views
        /// <summary>
        /// Page cache. Each field starts null and is filled on first use by the ?? pattern in
        /// OnCommand or by the getters. Being static, the cached pages outlive any single
        /// controller instance.
        /// </summary>
        private static FleetManagementPage _fleetManagementPage = null;
        private static CreditsPage _creditsPage = null;
        private static VehiclesListPage _vehiclesListPage = null;
        /// <summary>
        /// Replaced with a fresh page on every VEHICLESMAINTENANCE command, so
        /// GetVehiclesServiceListPage returns the most recent one.
        /// </summary>
        private static VehiclesMaintenanceListPage _vehiclesServiceListPage = null;
        /// <summary>
        /// Replaced on each set-device command. It is exposed through SetDevicePage and
        /// GetDevicePage.
        /// </summary>
        private static SetDevicePage _setDevicePage = null;
        private static ReportPage _reportsPage = null;
        private static ConsumptionInputPage _consumptionInputPage = null;
        private static HomePage _homePage = null;
        private static SplashscreenPage _splashScreenPage = null;
        private static LoginPage _loginPage = null;
        private static ErrorPage _errorPage = null;
        private static DeadlinesListPage _deadlinesListPage = null;
        private static DeadlineDetailPage _deadlineDetailPage = null;
        /// <summary>
        /// Filled by GetMaintenancesIcon from the configuration's MaintenanceList. It stays null
        /// until that call completes.
        /// </summary>
        public List<GetMaintenanceType> maintenanceTypesList { get; set; }
        #endregion
        /// <summary>
        /// Whether the maintenance detail page was opened to create an entry or to edit one. It is
        /// set just before the page is shown.
        /// </summary>
        public enum MaintenanceState
        {
            New,
            Modify
        }

        /// <summary>
        /// The same New/Modify choice, for the deadline detail page.
        /// </summary>
        public enum DeadlineState
        {
            New,
            Modify
        }

        #region Properties
        /// <summary>
        /// Every menu command produced by the script in the constructor, unfiltered.
        /// RefreshNavigationMenu and GetHomePageFeatures filter it by role each time they run.
        /// </summary>
        private List<UICommand> _navigationCommands = null;
        /// <summary>
        /// Rebuilt on each VEHICLEMAINTENANCES command; null until the first one.
        /// </summary>
        private static VehicleMaintenancesListPage _vehicleMaintenancesListPage = null;
        /// <summary>
        /// Built by ADDMAINTENANCEDETAIL or by the MAINTENANCESELECTEDEVENT handler.
        /// MODIFYMAINTENANCEDETAIL reuses whatever page is stored here.
        /// </summary>
        private static MaintenanceDetailPage _maintenanceDetailPage = null;
        /// <summary>
        /// Holds the timer started in the constructor, keeping it referenced for the controller's
        /// lifetime.
        /// </summary>
        private DorteTia.Mobile.Threading.Timer _timer;

        /// <summary>
        /// Id of the vehicle picked in the maintenance vehicle list. The
        /// VEHICLEMAINTENANCESSELECTEDEVENT handler writes it, and the VEHICLEMAINTENANCES case
        /// reads it to load that vehicle's maintenances.
        /// </summary>
        private static int _maintenanceVehicleId;
        public static int MaintenanceVehicleId
        {
            get { return _maintenanceVehicleId; }
            set { _maintenanceVehicleId = value; }
        }
        /// <summary>
        /// Plate of that vehicle, used only in the maintenance list title.
        /// </summary>
        private static string _maintenanceVehicleLicensePlate;
        /// <summary>
        /// Set once the first configuration request finishes, whether or not it succeeded.
        /// </summary>
        private static bool _configurationRetrieved;
        /// <summary>
        /// Roles of the current user, reloaded from the service each time the menu or the home page
        /// features are built.
        /// </summary>
        private static List<ServiceDictionary> _userRoles;
        public static List<ServiceDictionary> UserRoles
        {
            get { return _userRoles; }
            set { _userRoles = value; }
        }
        /// <summary>
        /// Last section entered. It holds Unkwown until the first command sets it. OnCommand
        /// compares it with the target's section to compute reversed, and only then overwrites it.
        /// </summary>
        private static NavigationState CurrentNavigationState { get; set; }

        public static MaintenanceState CurrentMaintenanceState { get; set; }

        public static DeadlineState CurrentDeadlineState { get; set; }

        public static SetDevicePage SetDevicePage
        {
            get { return _setDevicePage; }
        }
        #endregion

        /// <summary>
        /// Sections tracked for the reversed decision. The splash screen and the maintenance and
        /// deadline detail pages leave it unchanged.
        /// </summary>
        private enum NavigationState
        {
            Unkwown,
            Login,
            MainMenu,
            Fleet,
            FleetDetails,
            VehicleList,
            VehiclesServiceListPage,
            VehicleMaintenancesPage,
            DeadlinesPage,
            SetDeviceList,
            Report,
            Consumption,
            Credits,
            Error
        }

        /// <summary>
        /// Selects how the vehicle list and its selection event behave. The shown code compares one
        /// value at a time, through switch cases.
        /// </summary>
        [Flags]
        public enum VehicleMode
        {
            Tracking = 0,
            Report = 1,
            Map = 2,
            VehiclesMaintenances = 3,
            Maintenances = 4,
            Deadlines = 5
        }
        /// <summary>
        /// The action the set-device page is opened for, picked by the menu target.
        /// </summary>
        [Flags]
        public enum SetDeviceMode
        {
            EngineLock=2,
            Service=1,
            ParkingProtection=3,
            Privacy=4
        }
        #region Constructors
        /// <summary>
        /// Loads and runs the embedded script, then calls its getMainViewCommands with the
        /// localized labels to get the full command list. Each label is wrapped in double quotes
        /// and separated by commas. The menu is then built with setMainPage true, and the timer is
        /// started last.
        /// </summary>
        public NavigationController()
        {
            ApplicationManager.Evaluate<object>(App.GetResource("MideTec.Resources.Scripts.NavigationController.js"));
            _navigationCommands = ApplicationManager.Evaluate<List<UICommand>>("getMainViewCommands(\"" + global::Resources.MideTecResources.LocalizzaLblNavigation
                                            + "\",\"" + global::Resources.MideTecResources.VehicleListLblNavigation
                                            + "\",\"" + global::Resources.MideTecResources.ReportLblNavigation
                                            + "\",\"" + global::Resources.MideTecResources.MaintenancesStr
                                            + "\",\"" + global::Resources.MideTecResources.MaintenancesStr
                                            + "\",\"" + global::Resources.MideTecResources.DeadlinesStr
                                            + "\",\"" + global::Resources.MideTecResources.EngineLockStr
                                            + "\",\"" + global::Resources.MideTecResources.ServiceStr
                                            + "\",\"" + global::Resources.MideTecResources.ParkingProtectionStr
                                            + "\",\"" + global::Resources.MideTecResources.PrivacyStr
                                            + "\",\"" + global::Resources.MideTecResources.HomeLblNavigation
                                            + "\",\"" + global::Resources.MideTecResources.LogoutLblNavigation
                                            + "\",\"" + global::Resources.MideTecResources.CreditsLblNavigation
                                            + "\")");
            RefreshNavigationMenu(true);

            // The callback posts to the main thread, so the TIMEREVENT case in OnEvent runs where
            // it can touch the fleet page.
            _timer = new DorteTia.Mobile.Threading.Timer(state => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Notify(TIMEREVENT)), this, 0, 1000, true);
        }


        /// <summary>
        /// Keeps a command when it has no Roles, or when any of the user's role codes is in its
        /// Roles. The break stops after the first match, so each command is added once. Example:
        /// Roles ["A","B"] with user codes ["C","B"] is kept on the second code. With no user roles
        /// the inner loop never runs, so even commands without Roles are dropped. The filtered list
        /// feeds both the menu and its custom list view.
        /// </summary>
        public void RefreshNavigationMenu(bool setMainPage = false)
        {
            UserRoles = MideTec.Services.Business.MideTec.GetUserRoles();
            var objNavigationCommands = new List<UICommand>();
            foreach (var c in _navigationCommands)
            {
                foreach (var r in UserRoles)
                {
                    if (c.Roles == null || c.Roles.Contains(r.ServiceCode))
                    {
                        objNavigationCommands.Add(c);
                        break;
                    }
                }
            }
            Initialize(objNavigationCommands, setMainPage, listView: new CustomMenuListView(objNavigationCommands));
        }

        /// <summary>
        /// Uses the same role filter as the menu, but a command whose Roles contain "AUTH" is left
        /// off the home page unless its Roles are null. Each kept command becomes a Feature built
        /// from its Key, its home page icon and the Key again.
        /// </summary>
        public List<Models.Feature> GetHomePageFeatures()
        {
            UserRoles = MideTec.Services.Business.MideTec.GetUserRoles();
            var objHomePageCommands = new List<MideTec.Models.Feature>();
            foreach (var c in _navigationCommands)
            {
                foreach (var r in UserRoles)
                {
                    if (c.Roles == null || (c.Roles.Contains(r.ServiceCode) && !c.Roles.Contains("AUTH")))
                    {
                        objHomePageCommands.Add(new Models.Feature(c.Key, c.HomePageIcon, c.Key));
                        break;
                    }
                }
            }
            return objHomePageCommands;
        }

        /// <summary>
        /// Prefers the first profile stored locally and asks the service only when none is stored.
        /// The starting 0 is overwritten on both paths.
        /// </summary>
        public int GetCustomerType()
        {
            DataAccess<UserProfile> dataAccess = new DataAccess<UserProfile>();
            UserProfile profile = dataAccess.GetItems().FirstOrDefault();
            int custType = 0;
            if (profile != null)
            {

                custType = profile.CustomerTypeId;

            }
            else
            {
                custType = MideTec.Services.Business.MideTec.getUserProfile().CustomerTypeId;
            }
            return custType;
        }

        #endregion

        #region Command and Events Management

        /// <summary>
        /// Maps args.Target to a page and three flags. animated pushes onto the detail, reversed
        /// replaces the page on top, and setDetail false shows the page as the app's main page
        /// instead of inside the navigation shell. Most cases also record the section in
        /// CurrentNavigationState. Cases that build a fresh page each time drop the previous
        /// instance.
        /// </summary>
        protected override void OnCommand(object sender, NavigateCommandArgs args)
        {
            bool animated = false;
            bool reversed = false;
            bool setDetail = true;
            Page toPage = null;
            switch (args.Target)
            {
                #region ErrorPage
                case ERRORPAGE:
                    // Cached pages are created on first request and reused afterwards.
                    toPage = _errorPage ?? (_errorPage = new ErrorPage());
                    CurrentNavigationState = NavigationState.Error;
                    break;
                #endregion

                #region Consumption
                case CONSUMPTIONINPUT:
                    toPage = _consumptionInputPage ?? (_consumptionInputPage = new ConsumptionInputPage());
                    CurrentNavigationState = NavigationState.Consumption;
                    break;
                #endregion

                #region Fleet
                case FLEETMANAGEMENT:
                    animated = true;
                    // Returning to the overview clears the page and switches it back to Default
                    // mode.
                    toPage = _fleetManagementPage ?? (_fleetManagementPage = new FleetManagementPage(FleetMode.Default));
                    _fleetManagementPage.Clear();
                    CurrentNavigationState = NavigationState.Fleet;
                    _fleetManagementPage.FleetMode = FleetMode.Default;
                    // Already on screen, the page gets no Appearing, so the overview is drawn here.
                    if (ReferenceEquals(_fleetManagementPage, GetCurrentPage()))
                        _fleetManagementPage.Refresh();
                    break;
                // Serves two callers: a map pin (a CustomPinPoint) or a vehicle list selection.
                // The pin path picks realtime tracking for a Running vehicle and history tracking
                // otherwise, centres on the vehicle and marks the map as origin. The list path
                // only marks the list as origin; it relies on the mode and vehicle that the
                // VEHICLESELECTEDEVENT handler stored before navigating. NavigateBack later reads
                // OriginCaller.
                case VEHICLETRACKING:
                    animated = true;
                    toPage = _fleetManagementPage ?? (_fleetManagementPage = new FleetManagementPage(FleetMode.Default));

                    _fleetManagementPage.Clear();
                    CurrentNavigationState = NavigationState.Fleet;
                    // Parameters must be an object array with at least one element. The first
                    // element picks the branch.
                    if (((object[])args.Parameters)[0] is CustomPinPoint)
                    {
                        VehiclePinPoint vehicle = (object[])args.Parameters != null && ((object[])args.Parameters).Count() > 0 ? ((object[])args.Parameters) [0] as VehiclePinPoint : null;
                        if (vehicle.State == VehiclePinPointState.Running)

                            _fleetManagementPage.FleetMode = FleetMode.RealtimeTracking;
                        else
                            _fleetManagementPage.FleetMode = FleetMode.HistoryTracking;

                        if (vehicle != null)
                        {
                            _fleetManagementPage.VehicleId = vehicle.VehicleId;
                            _fleetManagementPage.DoCenterRegion = true;
                            _fleetManagementPage.VehicleState = vehicle.State;
                        }

                        _fleetManagementPage.OriginCaller = OriginCaller.FleetMap;
                        _fleetManagementPage.Refresh();
                    }
                    else
                        _fleetManagementPage.OriginCaller = OriginCaller.FleetList;
                    break;

                #endregion
                // Deadlines list. reversed is true only when the previous section was the
                // maintenance vehicle list; in that case the deadlines page replaces that list
                // instead of being pushed.
                case SCHEDULED_EVENT:
                    animated = true;
                    reversed = CurrentNavigationState == NavigationState.VehiclesServiceListPage;

                    toPage = _deadlinesListPage ?? (_deadlinesListPage = new DeadlinesListPage());
                    CurrentNavigationState = NavigationState.DeadlinesPage;
                    _deadlinesListPage.Title = global::Resources.MideTecResources.DeadlinesStr;
                    break;
                // Builds a new maintenance vehicle list each time. Coming from that same section
                // sets reversed, so choosing it again replaces the top page rather than stacking a
                // second list.
                case VEHICLESMAINTENANCE:
                    animated = true;
                    reversed = CurrentNavigationState == NavigationState.VehiclesServiceListPage;

                    toPage = _vehiclesServiceListPage = new VehiclesMaintenanceListPage();
                    CurrentNavigationState = NavigationState.VehiclesServiceListPage;
                    _vehiclesServiceListPage.Title = global::Resources.MideTecResources.MaintenancesStr;
                    break;

                   
                #region Credits
                case CREDITSPAGE:
                    animated = true;
                    toPage = _creditsPage ?? (_creditsPage = new CreditsPage());
                    CurrentNavigationState = NavigationState.Credits;
                    break;
                #endregion

                #region Vehicles
                // The three list targets share one cached page and differ only in title and
                // VehicleMode. Coming back from the fleet map sets reversed, so the list replaces
                // the map instead of being pushed over it.
                case VEHICLESLISTTRACKING:
                case VEHICLESLISTREPORT:
                case VEHICLESLISTMAP:
                    animated = true;
                    reversed = CurrentNavigationState == NavigationState.Fleet;
                    toPage = _vehiclesListPage ?? (_vehiclesListPage = new VehiclesListPage());
                    CurrentNavigationState = NavigationState.VehicleList;

                    switch (args.Target)
                    {
                        case VEHICLESLISTTRACKING:
                            _vehiclesListPage.Title = global::Resources.MideTecResources.VehiclesListBarTitle;
                            _vehiclesListPage.VehicleMode = VehicleMode.Tracking;
                            break;

                        case VEHICLESLISTREPORT:
                            _vehiclesListPage.Title = global::Resources.MideTecResources.ReportVehicleListTitleBar;
                            _vehiclesListPage.VehicleMode = VehicleMode.Report;
                            break;

                        case VEHICLESLISTMAP:
                            _vehiclesListPage.Title = global::Resources.MideTecResources.VehiclesListStr;
                            _vehiclesListPage.VehicleMode = VehicleMode.Map;
                            break;
                    }
                    break;
                #endregion
                #region Services

                #region Vehicle Maintenances

                // Reads every detail of the selected vehicle from the maintenance vehicle list
                // page and builds a new maintenance list for it. The id comes from
                // _maintenanceVehicleId, so the selection handler must have stored it first.
                // GetVehiclesServiceListPage creates a list page if none exists. The title is
                // MaintenancesStr, then " - ", then the stored plate.
                case VEHICLEMAINTENANCES:
                    string iconVehicle = GetVehiclesServiceListPage().GetSelectedVehicleIconText();
                    string licensePlate = GetVehiclesServiceListPage().GetSelectedLicensePlate();
                    List<Maintenance> calendars = GetVehiclesServiceListPage().GetMaintenancesForSelectedVehicle(_maintenanceVehicleId);
                    float? actualKms = GetVehiclesServiceListPage().GetSelectedActualKms();
                    string brand = GetVehiclesServiceListPage().GetSelectedBrand();
                    string model = GetVehiclesServiceListPage().GetSelectedModel();
                    DateTime matriculationDate = GetVehiclesServiceListPage().GetSelectedMatriculationDate();
                    string fuelType = GetVehiclesServiceListPage().GetSelectedFuelType();
                    animated = true;
                    // The selection handler sets the section to VehiclesServiceListPage just
                    // before navigating, so on that path reversed is false and the list is pushed.
                    reversed = CurrentNavigationState == NavigationState.VehicleMaintenancesPage;
                    toPage = _vehicleMaintenancesListPage = new VehicleMaintenancesListPage(licensePlate, iconVehicle, calendars, actualKms,brand,model,matriculationDate,fuelType);
                    CurrentNavigationState = NavigationState.VehicleMaintenancesPage;
                    _vehicleMaintenancesListPage.Title = global::Resources.MideTecResources.MaintenancesStr + " - " + _maintenanceVehicleLicensePlate;

                    break;
                case ADDMAINTENANCEDETAIL:
                    // A new maintenance starts with SMS and email notifications on, no due date,
                    // no alert offsets ticked and a fixed maintenance type id. Kilometres, brand
                    // and model are copied from the selected vehicle.
                    var item = new Views.VehicleMaintenanceItem
                    {
                        Icona = "",
                        KilometriAttuali =  GetVehiclesServiceListPage().GetSelectedActualKms().ToString(),
                        Brand = GetVehiclesServiceListPage().GetSelectedBrand(),
                        Modello = GetVehiclesServiceListPage().GetSelectedModel(),
                        NotificaSmsAbilitata = true,
                        NotificaEmailAbilitata = true,
                        DataScadenza = null,
                        Note = "",
                        IdTipoManutenzione = Guid.Parse("cf906a4b-7b03-4446-9a2d-1d9e0e5b441e"),
                        PreAllarmi = new AlertOffsets { KM = new List<float>(), DD = new List<float>() }
                    };

                    // Each add builds a new detail page, so no data from an earlier edit is
                    // carried over.
                    animated = true;
                    CurrentMaintenanceState = MaintenanceState.New;
                    toPage = _maintenanceDetailPage = new MaintenanceDetailPage(item);
                    _maintenanceDetailPage.Title = global::Resources.MideTecResources.NewServiceStr;

                    break;
                // Precondition: _maintenanceDetailPage must already hold the page to edit. The
                // MAINTENANCESELECTEDEVENT handler stores it before navigating here.
                case MODIFYMAINTENANCEDETAIL:
                    animated = true;
                    toPage = _maintenanceDetailPage;
                    CurrentMaintenanceState = MaintenanceState.Modify;

                    _maintenanceDetailPage.Title = global::Resources.MideTecResources.ModifyStr;
                    break;
                #endregion

                #region Deadlines
                    // A new deadline starts with SMS and email notifications on and no due date.
                    // It uses the same new-item title as the maintenance page.
                    case ADDDEADLINEDETAIL:
                    var deadlineItem = new Views.DeadlineItem
                    {
                        Icona = "",
                        NotificaSmsAbilitata = true,
                        NotificaEmailAbilitata = true,
                        DataScadenza = null,
                        Note = "",
                    };

                    animated = true;
                    CurrentDeadlineState = DeadlineState.New;
                    toPage = _deadlineDetailPage = new DeadlineDetailPage(deadlineItem);
                    _deadlineDetailPage.Title = global::Resources.MideTecResources.NewServiceStr;

                    break;
                // Precondition: _deadlineDetailPage must already hold the page to edit. The
                // DEADLINESELECTEDEVENT handler stores it before navigating here.
                case MODIFYDEADLINEDETAIL:
                    animated = true;
                    toPage = _deadlineDetailPage;
                    CurrentDeadlineState = DeadlineState.Modify;

                    _deadlineDetailPage.Title = global::Resources.MideTecResources.ModifyStr;
                    break;
                #endregion

                #region Set Device

                // Each of the four targets builds a fresh SetDevicePage in the chosen mode and
                // stores it in _setDevicePage, where SetDevicePage and GetDevicePage read it.
                // Switching between these targets while already in that section sets reversed, so
                // the new page replaces the previous one.
                case VEHICLESLISTENGINELOCK:
                    case VEHICLESLISTSERVICE:
                    case PARKINGPROTECTION:
                    case PRIVACY:
                    animated = true;
                    reversed = CurrentNavigationState == NavigationState.SetDeviceList;
                    CurrentNavigationState = NavigationState.SetDeviceList;

                    switch (args.Target)
                    {
                        case VEHICLESLISTENGINELOCK:
                            toPage = _setDevicePage = new SetDevicePage();
                            _setDevicePage.Title = global::Resources.MideTecResources.EngLockVehiclesListTitleBar;
                            _setDevicePage.SetDeviceMode = SetDeviceMode.EngineLock;
                            break;

                        case VEHICLESLISTSERVICE:
                            toPage = _setDevicePage = new SetDevicePage();
                            _setDevicePage.Title = global::Resources.MideTecResources.ServiceVehiclesListTitleBar;
                            _setDevicePage.SetDeviceMode = SetDeviceMode.Service;
                            break;

                        case PARKINGPROTECTION:
                            toPage = _setDevicePage = new SetDevicePage();
                            _setDevicePage.Title = global::Resources.MideTecResources.ParkingProtectionListBarTitle;
                            _setDevicePage.SetDeviceMode = SetDeviceMode.ParkingProtection;
                            break;

                        case PRIVACY:
                            toPage = _setDevicePage = new SetDevicePage();
                            _setDevicePage.Title = global::Resources.MideTecResources.PrivacyStr;
                            _setDevicePage.SetDeviceMode = SetDeviceMode.Privacy;
                            break;

                    }
                    break;
                #endregion
                #endregion

                #region Reports
                // Expects the vehicle id as the first element of an object array, boxed as int.
                // The cached report page gets the new id on every call.
                case REPORTS:
                    animated = true;
                    toPage = _reportsPage ?? (_reportsPage = new ReportPage());
                    _reportsPage.VehicleId = (int)((object[])args.Parameters)[0];
                    CurrentNavigationState = NavigationState.Report;
                    break;
                #endregion

                #region Home
                // Also hides the side menu, so the home page is shown uncovered.
                case HOMEPAGE:
                    toPage = _homePage ?? (_homePage = new HomePage());
                    NavigationView.SetIsPresented(false);
                    CurrentNavigationState = NavigationState.MainMenu;
                    break;
                #endregion

                #region Splash screen
                // Shown as the app's main page, outside the navigation shell. The section is left
                // unchanged.
                case SPLASHSCREEN:
                    toPage = _splashScreenPage ?? (_splashScreenPage = new SplashscreenPage());
                    setDetail = false;
                    break;
                #endregion

                #region Login
                // Login also replaces the main page. The shell comes back with the next command
                // that has setDetail true.
                case LOGIN:
                    toPage = _loginPage ?? (_loginPage = new LoginPage());
                    CurrentNavigationState = NavigationState.Login;
                    setDetail = false;
                    break;
                // Logs out through the login page, resets the home page buttons and hides the menu
                // before showing login. Precondition: the home page must already exist, since
                // _homePage is used directly here.
                case LOGOUT:
                    toPage = _loginPage ?? (_loginPage = new LoginPage());
                    CurrentNavigationState = NavigationState.Login;
                    _loginPage.DoLogout();
                    _homePage.setButtonsFlag();
                    setDetail = false;
                    NavigationView.IsPresented = false;
                    break;
                #endregion

                default:
                    throw new NotImplementedException();
            }
            if (toPage != null)
            {
                if (setDetail)
                {
                    // Skip the push when the target is already the visible page, so picking the
                    // current menu entry again stacks nothing.
                    // An animated target is pushed onto the detail; any other replaces the whole
                    // detail, so it becomes the root. Reversed replaces the page on top.
                    if (!ReferenceEquals(toPage, GetCurrentPage()))
                        NavigationView.NavigateAsync(toPage, animated, reversed);
                    // Runs even when the push was skipped. This makes the shell the main page
                    // again after the splash screen or login had replaced it.
                    App.SetMainPage(NavigationView);
                }
                else
                {
                    // With setDetail false, the page itself becomes the main page and the
                    // navigation shell is left out.
                    App.SetMainPage(toPage);
                }
            }
        }

        /// <summary>
        /// Decides back behaviour for the fleet page by its origin. From the map in a tracking
        /// mode, it switches the same page back to the Default overview and returns true; in
        /// Default it returns false. From the list, it goes back to the tracking list and returns
        /// true. With any other origin it also goes to the list but returns false. Any other page
        /// returns false with nothing done.
        /// </summary>
        public static bool NavigateBack(Page fromPage)
        {
            if (fromPage is FleetManagementPage)
            {
                var fmp = fromPage as FleetManagementPage;
                switch (fmp.OriginCaller)
                {
                    case OriginCaller.FleetMap:
                        switch (fmp.FleetMode)
                        {
                            case FleetMode.HistoryTracking:
                            case FleetMode.RealtimeTracking:
                                fmp.FleetMode = FleetMode.Default;
                                fmp.Refresh();
                                return true;
                            default:
                                return false;
                        }

                    case OriginCaller.FleetList:
                        NavigateTo(VEHICLESLISTTRACKING);
                        return true;
                    default:
                        NavigateTo(VEHICLESLISTTRACKING);
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns page events into navigation. page is the visible page, read once before the
        /// switch. Events not listed are ignored.
        /// </summary>
        protected override void OnEvent(object s, EventCommandArgs e)
        {
            Page page = GetCurrentPage();

            switch (e.EventName)
            {
                #region Pin Clicked
                // Pin taps count only while the fleet page is visible. In Default mode the pin
                // opens tracking for that vehicle through the pin branch of VEHICLETRACKING. In a
                // tracking mode it opens the report for the pin's vehicle.
                case "CustomPinClicked":
                    if (ReferenceEquals(page, _fleetManagementPage))
                    {
                        switch (_fleetManagementPage.FleetMode)
                        {
                            case FleetMode.Default:
                                NavigateTo(NavigationController.VEHICLETRACKING, ((object[])e.Parameters)[0]);
                                break;
                            case FleetMode.HistoryTracking:
                            case FleetMode.RealtimeTracking:
                                CustomPinPoint pin = ((object[])e.Parameters)[0] as CustomPinPoint;
                                NavigateTo(NavigationController.REPORTS, pin.VehicleId);
                                break;
                        }
                    }
                    break;
                #endregion

                #region Timer event
                // Runs on each timer tick on the main thread. Only a visible fleet page in
                // realtime mode refreshes its countdown.
                case NavigationController.TIMEREVENT:
                    var realtime = ReferenceEquals(page, _fleetManagementPage)
                        && _fleetManagementPage.FleetMode == FleetMode.RealtimeTracking;

                    if (realtime)
                    {
                        _fleetManagementPage.RefreshCountdown(true);
                    }
                    
                    break;
                    #endregion
                #region Vehicle List Event
                // Parameters are the clicked VehicleItem and the list's VehicleMode. Tracking and
                // Map set the fleet page's mode and vehicle before navigating, because
                // VEHICLETRACKING's list branch does not set them. Report navigates with the
                // vehicle's ID. Other modes do nothing.
                case VEHICLESELECTEDEVENT:
                    System.Diagnostics.Debug.Assert(((object[])e.Parameters).Count() == 2);
                    VehicleItem vehicle = ((object[])e.Parameters)[0] as VehicleItem;
                    VehicleMode listMode = (VehicleMode)((object[])e.Parameters)[1];

                    switch (listMode)
                    {
                        case VehicleMode.Tracking:
                        case VehicleMode.Map:
                            page = _fleetManagementPage ?? (_fleetManagementPage = new FleetManagementPage(FleetMode.Default));
                            // State "V" selects realtime tracking with a Running pin state. Any
                            // other value selects history tracking with Stopped.
                            if (vehicle.State == "V")
                            {
                                _fleetManagementPage.FleetMode = FleetMode.RealtimeTracking;
                                _fleetManagementPage.VehicleState = VehiclePinPointState.Running;
                            }
                            else
                            {
                                _fleetManagementPage.FleetMode = FleetMode.HistoryTracking;
                                _fleetManagementPage.VehicleState = VehiclePinPointState.Stopped;
                            }

                            if (vehicle != null)
                            {
                                _fleetManagementPage.VehicleId = Convert.ToInt32(vehicle.ID);
                                _fleetManagementPage.DoCenterRegion = true;
                            }

                            NavigateTo(NavigationController.VEHICLETRACKING, vehicle);
                            break;

                        case VehicleMode.Report:
                            if (vehicle != null)
                            {
                                NavigateTo(NavigationController.REPORTS, vehicle.ID);
                            }
                            break;
                    }
                    break;
                #endregion
                #region Vehicle Maintenance Event
                // Stores the picked vehicle's id and plate in the static fields that the
                // VEHICLEMAINTENANCES case reads, then navigates. The id passed along is not read
                // by that case.
                case VEHICLEMAINTENANCESSELECTEDEVENT:
                    var selectedVehicleMaintenance = ((object[])e.Parameters)[0] as VehiclesMaintenanceItem;
                    _maintenanceVehicleId = selectedVehicleMaintenance.ID;
                    _maintenanceVehicleLicensePlate = selectedVehicleMaintenance.LicensePlate;
                    CurrentNavigationState = NavigationState.VehiclesServiceListPage;

                    NavigateTo(NavigationController.VEHICLEMAINTENANCES, _maintenanceVehicleId);

                    break;
                #endregion
                #region Maintenance Event
                // Builds the detail page for the chosen maintenance before navigating, so
                // MODIFYMAINTENANCEDETAIL finds a stored page.
                case MAINTENANCESELECTEDEVENT:
                    var selectedMaintenance = ((object[])e.Parameters)[0] as VehicleMaintenanceItem;
                    CurrentMaintenanceState = MaintenanceState.Modify;

                    page = _maintenanceDetailPage = new MaintenanceDetailPage(selectedMaintenance);

                    NavigateTo(NavigationController.MODIFYMAINTENANCEDETAIL);

                    break;
                #endregion
                #region Deadline Event
                // Builds the detail page for the chosen deadline before navigating, so
                // MODIFYDEADLINEDETAIL finds a stored page.
                case DEADLINESELECTEDEVENT:
                    var selectedDeadline = ((object[])e.Parameters)[0] as DeadlineItem;
                    CurrentDeadlineState = DeadlineState.Modify;

                    page = _deadlineDetailPage = new DeadlineDetailPage(selectedDeadline);

                    NavigateTo(NavigationController.MODIFYDEADLINEDETAIL);

                    break;
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Returns the stored set-device page, creating and storing one if no set-device target has
        /// run yet.
        /// </summary>
        public static SetDevicePage GetDevicePage()
        {
            return _setDevicePage = _setDevicePage ?? new SetDevicePage();
        }

        /// <summary>
        /// Returns the current maintenance vehicle list page, creating one on first use. The
        /// VEHICLEMAINTENANCES and ADDMAINTENANCEDETAIL cases read the selected vehicle from it.
        /// </summary>
        public static VehiclesMaintenanceListPage GetVehiclesServiceListPage()
        {
            return _vehiclesServiceListPage = _vehiclesServiceListPage ?? new VehiclesMaintenanceListPage();
        }

        /// <summary>
        /// Creates nothing: this stays null until a VEHICLEMAINTENANCES command has run.
        /// </summary>
        public static VehicleMaintenancesListPage GetVehicleMaintenancesListPage()
        {
            return _vehicleMaintenancesListPage;
        }

        /// <summary>
        /// Only the first call asks the service. The flag is set in finally, so a failed first
        /// request still counts and its exception reaches the caller. Every later call returns a
        /// newly constructed Configuration without contacting the service.
        /// </summary>
        public static async Task<Configuration> RetrieveConfiguration()
        {
            Configuration config = new Configuration();

            if (!_configurationRetrieved)
            {
                try
                {
                    config = await MideTec.Services.Business.MideTec.GetConfiguration();
                }
                finally
                {
                    _configurationRetrieved = true;
                }
            }

            return config;
        }

        /// <summary>
        /// Being async void, callers cannot await it, so maintenanceTypesList is filled some time
        /// after the call returns. Only the first configuration load carries service data. A later
        /// call stores the MaintenanceList of a newly constructed Configuration.
        /// </summary>
        public async void GetMaintenancesIcon()
        {
            var config =  await RetrieveConfiguration();
            maintenanceTypesList = config.MaintenanceList;
        }
    }
}
