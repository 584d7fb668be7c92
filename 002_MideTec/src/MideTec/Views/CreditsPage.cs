/*
 * Shows the credits screen in the web view: it loads the local credits HTML, records the current
 * UI culture name, for example "it-IT", and passes it to the page's JavaScript translate function
 * once navigation reaches that file.
 */
using Xamarin.Forms;
using DorteTia.Mobile.Application;
using System.Dynamic;
using System;
using System.Globalization;

namespace MideTec.Views
{
    public class CreditsPage: WebViewPage
    {
        static string userLanguage;

        public CreditsPage()
        {
            Title = global::Resources.MideTecResources.CreditsBarTitle;
        }

        protected override void OnInitializeWebViewAsync(ExtendedWebView webView)
        {
            WebView.LoadHTMLFromFile("CreditViewPage.html","Content");
            userLanguage = CultureInfo.CurrentUICulture.ToString();
            WebView.Navigated += WebView_Navigated;

        }

        void WebView_Navigated(object sender, CookieNavigatedEventArgs args)
        {
            // Only navigations ending in the credits file trigger translation, so other pages
            // loaded in the same view are left untouched.
            if(args.Url.EndsWith("CreditViewPage.html")){
                SetLanguage();
            }
        }

        void SetLanguage(){
            WebView.CallJsFunction ("translate", userLanguage);
        }





	}
}
