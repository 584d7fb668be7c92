/*
 * Hosts the home screen as a local HTML page in the web view. On initialization it records the UI
 * culture, loads the page and registers a "menuCommand" callback that hands the command string to
 * BaseNavigationController.NavigateTo. Each time navigation lands on the home HTML, the enabled
 * features from App.NavigationController are pushed into the page, and the language is sent only
 * while the flag allows it.
 */
using System;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.Model;
using Plugin.Connectivity;
using Xamarin.Forms;
using MideTec.Resources;
using System.Globalization;
using System.Dynamic;
using RemoteAngelFleet;

namespace MideTec.Views
{
	public class HomePage: WebViewPage
    {
        static string userLanguage = null;
        /// <summary>
        /// Static, so it is shared by every HomePage instance; each constructor sets it back to
        /// true.
        /// </summary>
        static bool setButtons = true;

        public HomePage ()
        {
            Title = global::Resources.MideTecResources.HomeBarTitle;
            setButtons = true;
        }

        protected override void OnInitializeWebViewAsync(ExtendedWebView webView)
        {
            userLanguage = CultureInfo.CurrentUICulture.ToString();
            WebView.LoadHTMLFromFile ("Content/HomePageView.html");

            //Register call back to native code
            WebView.RegisterCallback("menuCommand", MenuCommandCallback);


            WebView.Navigated += WebView_Navigated;
        }

        void SetMenuEnabledFeatures()
        {
            WebView.CallJsFunction("enableFeatures", App.NavigationController.GetHomePageFeatures());
            // After the first send the flag turns false, so later navigations to the home page
            // refresh features but not the language.
            if (setButtons) {
                WebView.CallJsFunction ("setLanguage", userLanguage);
                setButtons = false;
            }
        }

        void MenuCommandCallback(string command)
        {
            RemoteAngelFleet.BaseNavigationController.NavigateTo(command);
        }

        void WebView_Navigated(object sender, CookieNavigatedEventArgs args)
        {
            if(args.Url.EndsWith("HomePageView.html")){
                SetMenuEnabledFeatures();
            }
        }

        public void setButtonsFlag()
        {
            // Flips rather than sets the flag, so two calls cancel each other out.
            setButtons = !setButtons;
        }

    }
}
