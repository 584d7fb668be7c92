/*
 * Boots the application. The constructor sets the resource culture from the platform localization
 * service and records this assembly as the default one. Each start, and each resume that finds no
 * controller, creates a navigation controller and runs Startup. Startup logs in with the stored
 * credentials and opens HOMEPAGE only for an authenticated result, LOGIN otherwise.
 */
using System;
using Xamarin.Forms;
using System.IO;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Alrifen.InfoSmartCity.Common.Model;
using DorteTia.Mobile.DataAccess;
using System.Reflection;
using DorteTia.Mobile;
using RemoteAngelFleet;
using DorteTia.Mobile.Threading;
using MideTec.Services.Business;

namespace MideTec
{
    public class App : Alrifen.Mobile.App
    {
		private static NavigationController _navigationController;

		public App()
		{
            global::Resources.MideTecResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            DefaultApplicationAssembly = GetType().GetTypeInfo().Assembly;
        }

        public static Layout<View> MainView
        {
            get;
            private set;
        }

        public static NavigationController NavigationController
        {
            get { return App._navigationController; }
        }

        /// <summary>
        /// Opens an embedded resource of this assembly by its manifest name and lets
        /// GetResourceFromStream turn the stream into the returned string.
        /// </summary>
        public static string GetResource(string path)
        {
            Stream stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(path);
            return GetResourceFromStream(stream);
        }

        protected override void OnStart()
		{
            // A controller left from an earlier start is unregistered and cleared before its
            // replacement is created.
            if (_navigationController != null)
            {
                _navigationController.Unregister();
                _navigationController = null;
            }
            _navigationController = new NavigationController();
            Startup();
        }

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
            // Resume rebuilds the controller and reruns startup only when none exists; an existing
            // controller is kept unchanged.
            if (_navigationController == null)
            {
                _navigationController = new NavigationController();
                Startup();
            }
        }

        private async void Startup()
        {
            // LOGIN is the default and is kept for a missing stored profile, a null login result
            // or an unauthenticated one.
            string mainPage = "LOGIN";
            var loginRequestModel = GetLoginRequestModel();
            if (loginRequestModel != null)
            {
                var userProfile = await MideTec.Services.Business.MideTec.LoginAsync(loginRequestModel);
                
                if (userProfile != null)
                {
                    mainPage = userProfile.IsAuthenticated ? "HOMEPAGE" : "LOGIN";
                    // The maintenances icon is fetched only for an authenticated user, while the
                    // menu refresh below runs for any non-null login result.
                    if (userProfile.IsAuthenticated)
                        App.NavigationController.GetMaintenancesIcon();

                    App.NavigationController.RefreshNavigationMenu(false);
                }
                else
                {
                    mainPage = "LOGIN";
                }
            }
            else
            {
                mainPage = "LOGIN";
            }
            SetMainPage(mainPage);
        }
        /// <summary>
        /// Builds credentials from the first stored UserProfile, leaving device type and
        /// registration id empty; returns null when no profile is stored.
        /// </summary>
        private static LoginRequestModel GetLoginRequestModel()
        {
            var dataAccess = new DataAccess<UserProfile>();
            UserProfile loginModel = dataAccess.GetFirstItem();
            if (loginModel != null)
            {
                return new LoginRequestModel()
                {
                    Username = loginModel.Username,
                    Password = loginModel.Password,
                    DeviceType = "",
                    RegistrationId = ""
                };
            }
            return null;
        }

        private void SetMainPage(string mainPage)
        {
            // The navigation call is handed to a timer callback instead of being made directly
            // here.
            Timer timer = new Timer((state) => {
                BaseNavigationController.NavigateTo(mainPage);
            }, this, 1000, -1, true);
        }
    }
}
