/*
 * Starts the app from a splash web view that loads a local HTML page and wires a named callback
 * and navigation events. It then tries to log in with the first stored user profile. The login
 * result decides, through SetMainPage, whether a timer callback navigates to HOMEPAGE or LOGIN;
 * with no stored profile it goes to LOGIN.
 */
using System;
using System.Linq;
using DorteTia.Mobile;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.DataAccess;
using DorteTia.Mobile.Threading;
using MideTec.Services.Business;
using Alrifen.InfoSmartCity.Common.Model;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using RemoteAngelFleet;
using Resources;
using XLabs;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Timer = DorteTia.Mobile.Threading.Timer;

namespace MideTec.Views
{
    public class SplashscreenPage : WebViewPage
    {
        /// <summary>
        /// Keeps a reference to the navigation timer created in SetMainPage.
        /// </summary>
        private Timer _timer;

        public SplashscreenPage()
        {
        }

        /// <summary>
        /// Crea un <see cref="LoginRequestModel"/>, se un utente è registrato al sistema.
        /// </summary>
        private static LoginRequestModel GetLoginRequestModel()
        {
            // Takes the first stored profile; with none stored the method returns null, which
            // makes OnInitializeWebViewAsync skip the login call.
            var userProfiles = new DataAccess<UserProfile>();
            var profile = userProfiles.GetItems().FirstOrDefault();

            if (profile != null)
            {
                return new LoginRequestModel
                {
                    Username = profile.Username,
                    Password = profile.Password,
                    DeviceType = "",
                    RegistrationId = ""
                };
            }

            return null;
        }

        public void SetMainPage(bool isAuthenticated)
        {
            // Navigation runs from the timer callback rather than directly, so the splash page
            // stays shown until the timer fires; isAuthenticated is captured by the lambda.
            _timer = new Timer(state =>
            {
                BaseNavigationController.NavigateTo(isAuthenticated ? "HOMEPAGE" : "LOGIN");
            }, this, 1000, -1, true);
        }

        private void SampleCall(string result)
        {
            // Callbacks from the web view may arrive off the UI thread, so the alert is posted to
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                AlertHelper.TestAlert(this, result);
            });
        }

        private void WebView_Navigating(object sender, EventArgs<Uri> args)
        {
        }

        private void WebView_Navigated(object sender, CookieNavigatedEventArgs args)
        {
            if(args.Cookies.Count == 2)
            {
            }
        }

        protected override async void OnInitializeWebViewAsync(ExtendedWebView webView)
        {
            WebView.LoadHTMLFromFile("SplashScreenView.html", "Content");
            // Binds the name splashTest to SampleCall, so a call under that name from the loaded
            // page shows its result string in an alert.
            WebView.RegisterCallback("splashTest", SampleCall);
            WebView.Navigating += WebView_Navigating;
            WebView.Navigated += WebView_Navigated;

            var request = GetLoginRequestModel();
            var authenticated = false;

            if (request != null)
            {
                // Sends the stored username and password; only IsAuthenticated from the returned
                // profile is used.
                var userProfile = await MideTec.Services.Business.MideTec.LoginAsync(request);
                authenticated = userProfile.IsAuthenticated;

                SetMainPage(authenticated);
            }
            else
            {
                SetMainPage(authenticated);
            }
        }
    }
}
