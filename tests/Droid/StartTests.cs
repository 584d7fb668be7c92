/*
 * Launches the app and checks three things: the login page becomes the main page, its web view
 * loads the packaged LoginView.html, and its first script call begins with translate(.
 */
using DorteTia.Mobile.Application;
using MideTec.Views;
using Xunit;

namespace MideTec.Tests.Droid
{
    public class StartTests
    {
        [Fact]
        public void The_launcher_shows_the_login_page_with_its_web_view_loaded()
        {
            Phone.Launch();

            var login = Phone.WaitFor<LoginPage>();
            var webView = Phone.Find<ExtendedWebView>(login);
            Ui.WaitUntil(() => webView.ScriptCalls.Count > 0, what: "translate");

            Assert.Same(login, Ui.Run(() => Xamarin.Forms.Application.Current.MainPage));
            Assert.Equal("file:///android_asset/Content/LoginView.html", Ui.Run(() => webView.Uri.AbsoluteUri));
            Assert.StartsWith("translate(", Ui.Run(() => webView.ScriptCalls[0]));
        }
    }
}
