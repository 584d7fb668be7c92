/*
 * Shows a login form as HTML inside a web view and turns what the user submits into a remote
 * sign-in. On initialization the page loads LoginView.html, registers a "login" JavaScript
 * callback that routes to Login_Clicked, and, once navigation to that file completes, passes the
 * current UI culture to the page's translate function. Login_Clicked checks connectivity, builds a
 * request with the hashed password, awaits the login and then either saves the profile and
 * navigates home or shows an alert. DoLogout removes the stored profiles. The static userLanguage
 * field is written during initialization and read by the navigation handler.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.Crypto;
using DorteTia.Mobile.DataAccess;
using MideTec.Services.Business;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Plugin.Connectivity;
using RemoteAngelFleet;
using Xamarin.Forms;
using XLabs.Forms;
using XLabs.Forms.Controls;


namespace MideTec.Views
{
	public class LoginPage : WebViewPage
	{
	    private static string userLanguage;

		public LoginPage()
		{
            Title = global::Resources.MideTecResources.LoginBarTitle;
		}

	    /// <summary>
	    /// Because this is async void, the surrounding catch is the only place a failure is
	    /// handled, and it reports every exception as a connection error.
	    /// </summary>
	    private async void Login_Clicked(InputUser user)
	    {
            try
            {
                var loginRequest = GetLoginRequestModel(user);
                var isAuthenticated = false;
                UserProfile userProfile = null;

                if (CrossConnectivity.Current.IsConnected )
                {
                    ShowBusyIndicator();

                    if (loginRequest != null)
                    {
                        userProfile = await MideTec.Services.Business.MideTec.LoginAsync(loginRequest);

                        if (userProfile != null)
                        {
                            // A profile counts as authenticated only when CustomerTypeId is 3. Any
                            // other type leaves isAuthenticated false, so the non-null profile
                            // falls into the else-if branch below, which clears the form and shows
                            // the failed-login alert.
                            if (userProfile.CustomerTypeId == 3)
                                isAuthenticated = userProfile.IsAuthenticated;
                        }
                        else
                        {
                            // When the profile is null, the alert is raised here, and neither
                            // branch below runs because isAuthenticated stays false and
                            // userProfile is null.
                            HideBusyIndicator();
                            Device.BeginInvokeOnMainThread(() => AlertHelper.FailedLoginAlert(this));
                        }
                    }

                    if (isAuthenticated)
                    {
                        // The profile is written to local storage only when RememberMe was ticked;
                        // DoLogout removes it again.
                        if (user.RememberMe)
                        {
                            var profileAccess = new DataAccess<UserProfile>();
                            if (userProfile != null) profileAccess.PostItem(userProfile);
                        }
                        

                        HideBusyIndicator();
                        App.NavigationController.RefreshNavigationMenu(false);
                        BaseNavigationController.NavigateTo("HOMEPAGE");
                    }
                    else if (userProfile != null && !isAuthenticated)
                    {
                        HideBusyIndicator();

                        // The JavaScript call and the alert are dispatched to the main thread
                        // because this code runs after an await.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            WebView.CallJsFunction("clearLogin");
                            AlertHelper.FailedLoginAlert(this);
                        });
                    }
                }
                else
                {
                    HideBusyIndicator();
                    Device.BeginInvokeOnMainThread(() => { AlertHelper.ConnectionErrorAlert(this); });
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(@"LOGIN ERROR: {0} ", ex);
                HideBusyIndicator();
                Device.BeginInvokeOnMainThread(() => { AlertHelper.ConnectionErrorAlert(this); });
            }
        }

		static LoginRequestModel GetLoginRequestModel(InputUser user)
		{
			// The password is sent as its SHA1 hash rather than in plain form.
			return new LoginRequestModel() { Username = user.Username, Password = new SHA1().CalculateHash(user.Password), DeviceType = "", RegistrationId = "" };
		}

        public void DoLogout()
        {
            var profileAccess = new DataAccess<UserProfile>();
            // Deletes every stored UserProfile, so no remembered login survives.
            profileAccess?.DeleteAll<UserProfile>();
        }

        protected override void OnInitializeWebViewAsync(ExtendedWebView webView)
        {
            // The culture is captured once, for example "en-US", and sent later by SetLanguage.
            userLanguage = CultureInfo.CurrentUICulture.ToString();

            WebView.LoadHTMLFromFile("LoginView.html", "Content");
            WebView.RegisterCallback<InputUser>("login", (user) => Login_Clicked(user));
            WebView.Navigated += WebView_Navigated;
        }

        private void SetLanguage()
        {
            WebView.CallJsFunction("translate", userLanguage);
        }

        void WebView_Navigated(object sender, CookieNavigatedEventArgs args)
        {
            // Matching on the URL suffix means translate runs only after the login page itself has
            // loaded, and other navigations are ignored.
            if (args.Url.EndsWith("LoginView.html"))
            {
                SetLanguage();
            }
        }

        void DisplayAFailedLoginAlert()
        {
            AlertHelper.FailedLoginAlert(this);
        }

        void ClearLoginAndDisplayAFailedLoginAlert()
        {
            WebView.CallJsFunction("clearLogin");
            AlertHelper.FailedLoginAlert(this);
        }
        void DisplayAConnectionErrorAlert()
        {
            AlertHelper.ConnectionErrorAlert(this);
        }
    }

	/// <summary>
	/// Typed argument that the "login" web view callback hands to Login_Clicked.
	/// </summary>
	public class InputUser
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public bool RememberMe { get; set; }

		public InputUser(string username, string password, bool rememberMe)
		{
			Username = username;
			Password = password;
			RememberMe = rememberMe;
		}
	}
}
