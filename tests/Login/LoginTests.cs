/*
 * Covers signing in and out through the login page's web view. SignIn fills the form by sending
 * the login message that the page script would send, once the form has been translated. The tests
 * check the stored user profile afterwards, and the alert and cleared form after a refused or
 * offline sign-in. They also check automatic sign-in on restart and through the splash screen, and
 * that logging out removes the profile. The restart tests call Phone.Launch with freshData false
 * and expect the profile stored before the restart to be used.
 */
using System.Linq;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.DataAccess;
using DorteTia.Mobile.Views;
using MideTec.Views;
using Xamarin.Forms;
using Xunit;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MideTec.Tests.Login
{
    public class LoginTests
    {
        /// <summary>The user fills the login form and presses the button.</summary>
        public static void SignIn(string username, string password, bool rememberMe)
        {
            var login = Phone.WaitFor<LoginPage>();
            var webView = Phone.Find<ExtendedWebView>(login);
            // The form counts as ready once its script has received translate, and only then is
            // the login sent.
            Ui.WaitUntil(() => webView.ScriptCalls.Any(s => s.StartsWith("translate(")), what: "the login form");
            // The credentials are sent as a JSON object with Username, Password and RememberMe.
            Ui.Run(() => webView.MessageReceived("login", Newtonsoft.Json.JsonConvert.SerializeObject(new { Username = username, Password = password, RememberMe = rememberMe })));
        }

        [Fact]
        public void The_seed_user_signs_in_and_reaches_the_home_page_with_the_profile_stored()
        {
            Phone.Launch();
            SignIn("mario.rossi", "fleet2024", rememberMe: true);

            Phone.WaitFor<HomePage>();
            // After sign-in the main page is replaced by the navigation menu view.
            Assert.IsType<NavigationMenuView>(Ui.Run(() => Xamarin.Forms.Application.Current.MainPage));
            var stored = Ui.Run(() => new DataAccess<UserProfile>().GetFirstItem());
            Assert.Equal("mario.rossi", stored.Username);
            // The stored password is the SHA-1 hex digest of the entered password, not the plain
            // text.
            Assert.Equal(new DorteTia.Mobile.Crypto.SHA1().CalculateHash("fleet2024"), stored.Password);
        }
    
        [Theory]
        [InlineData("mario.rossi", "wrong")]
        [InlineData("mario.rossi", "")]
        [InlineData("guest", "guest2024")]
        public void A_refused_sign_in_alerts_clears_the_form_and_stays_on_login(string username, string password)
        {
            Phone.Launch();
            var webView = Phone.Find<ExtendedWebView>(Phone.WaitFor<LoginPage>());
            // The clearLogin calls are counted before signing in, so the later check can require
            // exactly one more, made by the refusal.
            var clears = Ui.Run(() => webView.ScriptCalls.Count(s => s == "clearLogin();"));

            SignIn(username, password, rememberMe: true);

            Assert.Equal(global::Resources.MideTecResources.WrongLoginAlert, Phone.WaitForAlert().Title);
            // The alert is answered before the clear count and the page are checked.
            Ui.Run(() => Screen.Answer(true));
            Assert.Equal(clears + 1, Ui.Run(() => webView.ScriptCalls.Count(s => s == "clearLogin();")));
            Assert.IsType<LoginPage>(Phone.Page);
            // A refused sign-in stores no profile, even with RememberMe set.
            Assert.Null(Ui.Run(() => new DataAccess<UserProfile>().GetFirstItem()));
        }

        [Fact]
        public void Without_network_the_sign_in_shows_the_connection_error()
        {
            Phone.Launch();
            // Airplane mode is turned on after launch, and the finally block turns it off again
            // even when an assertion fails, so later tests start with a network.
            StandIn.Device.AirplaneMode = true;
            try
            {
                SignIn("mario.rossi", "fleet2024", rememberMe: true);
                Assert.Equal(global::Resources.MideTecResources.ComunicationErrorTitle, Phone.WaitForAlert().Title);
                Ui.Run(() => Screen.Answer(true));
                Assert.IsType<LoginPage>(Phone.Page);
            }
            finally
            {
                StandIn.Device.AirplaneMode = false;
            }
        }

        [Fact]
        public void A_restart_signs_in_with_the_stored_profile_and_log_out_forgets_it()
        {
            Phone.Launch();
            SignIn("mario.rossi", "fleet2024", rememberMe: true);
            Phone.WaitFor<HomePage>();

            Phone.Launch(freshData: false);
            Phone.WaitFor<HomePage>(page => page.Parent?.Parent == App.NavigationController.NavigationView);
            // Logout waits until the configuration has loaded after the automatic sign-in, which
            // maintenanceTypesList being set shows.
            Ui.WaitUntil(() => App.NavigationController.maintenanceTypesList != null, what: "the configuration");

            var menu = Ui.Run(() => ((DorteTia.Mobile.Views.MenuPanel)App.NavigationController.NavigationView.Master).MenuListView);
            // Single throws unless the menu holds exactly one LOGOUT command.
            Ui.Run(() => menu.SelectedItem = ((System.Collections.Generic.IEnumerable<DorteTia.Mobile.Model.UICommand>)menu.ItemsSource).Single(c => c.Key == "LOGOUT"));
            Phone.WaitFor<LoginPage>();
            Assert.Null(Ui.Run(() => new DataAccess<UserProfile>().GetFirstItem()));

            SignIn("luca.bianchi", "fleet2024", rememberMe: false);
            var webView = Phone.Find<ExtendedWebView>(Phone.WaitFor<HomePage>());
            // The newest enableFeatures call is the one checked, and it must list the second
            // user's four features.
            Ui.WaitUntil(() => string.Join(",", Newtonsoft.Json.Linq.JArray.Parse(webView.ScriptCalls.Last(s => s.StartsWith("enableFeatures(")).Substring("enableFeatures(".Length).TrimEnd(';', ')')).Select(f => (string)f["ClickCommand"]))
                == "FLEETMANAGEMENT,VEHICLESLISTTRACKING,VEHICLESLISTREPORT,VEHICLESMAINTENANCE", what: "the second user's features");

            // The second user signed in without RememberMe, so this restart finds no profile and
            // shows the login page.
            Phone.Launch(freshData: false);
            Phone.WaitFor<LoginPage>();
        }
    
        [Fact]
        public void The_splash_screen_signs_in_with_the_stored_profile()
        {
            Phone.Launch();
            SignIn("mario.rossi", "fleet2024", rememberMe: true);
            Phone.WaitFor<HomePage>();

            // With a profile stored, the splash page loads its HTML from the app's assets and then
            // reaches the home page by itself.
            Ui.Run(() => NavigationController.NavigateTo(NavigationController.SPLASHSCREEN));
            var splash = Phone.WaitFor<SplashscreenPage>();
            Assert.Equal("file:///android_asset/Content/SplashScreenView.html", Ui.Run(() => Phone.Find<ExtendedWebView>(splash).Uri.AbsoluteUri));

            Phone.WaitFor<HomePage>();
        }
    }
}
