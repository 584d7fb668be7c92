/*
 * Page for when the app cannot communicate: it loads the splash screen HTML into its web view and
 * shows the connection error alert whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using DorteTia.Mobile.Application;
using Alrifen.Mobile.SignalR;
using Microsoft.AspNet.SignalR.Client;
using Plugin.Connectivity;

namespace MideTec.Views
{
    public class ErrorPage : WebViewPage
    {
        public ErrorPage()
        {
            Title = global::Resources.MideTecResources.AppTitle;
        }


		#region Eventi

        protected override void OnInitializeWebViewAsync (ExtendedWebView webView) 
		{
            WebView.LoadHTMLFromFile ("SplashScreenView.html", "Content");
        }


        /// <summary>
        /// The alert repeats on every appearance, not only the first.
        /// </summary>
        protected override void OnAppearing () 
		{
            // Mostro il messaggio di avviso per mancata connessione
            AlertHelper.ConnectionErrorAlert (this);
            base.OnAppearing();
		}

		#endregion


    }
}
