/*
 * Tests the credits web page, the error page and navigation to the consumption page. Credits signs
 * in, opens the credits page and waits for the web view to run its translate script. The tests
 * then read the script calls and the page's URI, or fire the JavaScript messages the page handles.
 */
using System.Linq;
using DorteTia.Mobile.Application;
using MideTec.Tests.Home;
using MideTec.Views;
using Xamarin.Forms;
using Xunit;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MideTec.Tests.Pages
{
    public class PageTests
    {
        private static CreditsPage Credits()
        {
            HomeTests.SignedIn();
            HomeTests.Select("CREDITSPAGE");
            var page = Phone.WaitFor<CreditsPage>();
            var webView = Phone.Find<ExtendedWebView>(page);
            // Loading is taken as finished once a translate call has run, since the language is
            // passed to the page only after it loads.
            Ui.WaitUntil(() => webView.ScriptCalls.Any(s => s.StartsWith("translate(")), what: "the credits translated");
            return page;
        }

        [Fact]
        public void The_credits_page_loads_and_is_translated_to_the_devices_language()
        {
            var page = Credits();

            var webView = Phone.Find<ExtendedWebView>(page);
            Assert.Equal(global::Resources.MideTecResources.CreditsBarTitle, Ui.Run(() => page.Title));
            Assert.Equal("file:///android_asset/Content/CreditViewPage.html", Ui.Run(() => webView.Uri.AbsoluteUri));
            Assert.Equal("translate(\"en-US\");", Ui.Run(() => webView.ScriptCalls.Last()));

            // The device locale is changed before the page is opened again, and finally restores
            // en_US so later tests run in English.
            Java.Util.Locale.Default = new Java.Util.Locale("it_IT");
            try
            {
                webView = Phone.Find<ExtendedWebView>(Credits());
                Assert.Equal("translate(\"it-IT\");", Ui.Run(() => webView.ScriptCalls.Last()));
            }
            finally
            {
                Java.Util.Locale.Default = new Java.Util.Locale("en_US");
            }
        }

        [Fact]
        public void A_web_page_shows_and_hides_the_busy_indicator_and_opens_links_in_the_browser()
        {
            var page = Credits();
            var webView = Phone.Find<ExtendedWebView>(page);
            var indicator = Phone.Find<ActivityIndicator>(page);

            // These messages stand for calls from the page's JavaScript, and each toggles the
            // indicator, the content's IsEnabled and the page's IsBusy together.
            Ui.Run(() => webView.MessageReceived("showBusyIndicator", ""));
            Ui.WaitUntil(() => indicator.IsVisible && indicator.IsRunning && !page.Content.IsEnabled && page.IsBusy, what: "the busy indicator");
            Ui.Run(() => webView.MessageReceived("hideBusyIndicator", ""));
            Ui.WaitUntil(() => !indicator.IsVisible && page.Content.IsEnabled && !page.IsBusy, what: "the content back");

            Ui.Run(() => webView.MessageReceived("openDeviceBrowser", "https://www.example.com/"));
            // The device records each URI it opens, and the last one must be the link sent in the
            // message.
            Assert.Equal("https://www.example.com/", StandIn.Device.OpenedUris.Last().AbsoluteUri);
        }

        [Fact]
        public void The_error_page_alerts_each_time_it_appears_and_the_consumption_page_opens()
        {
            HomeTests.SignedIn();
            // Two passes show the alert is raised each time the page appears, not only the first
            // time.
            for (var i = 0; i < 2; i++)
            {
                Ui.Run(() => NavigationController.NavigateTo(NavigationController.ERRORPAGE));
                var page = Phone.WaitFor<ErrorPage>();
                Assert.Equal(global::Resources.MideTecResources.ComunicationErrorTitle, Phone.WaitForAlert().Title);
                Ui.Run(() => Screen.Answer(true));
                Assert.Equal("file:///android_asset/Content/SplashScreenView.html", Ui.Run(() => Phone.Find<ExtendedWebView>(page).Uri.AbsoluteUri));
                // Going home between passes makes the next NavigateTo show the error page again.
                HomeTests.Select("HOMEPAGE");
                Phone.WaitFor<HomePage>();
            }

            Ui.Run(() => NavigationController.NavigateTo(NavigationController.CONSUMPTIONINPUT));
            Phone.WaitFor<ConsumptionInputPage>();
        }
    }
}
