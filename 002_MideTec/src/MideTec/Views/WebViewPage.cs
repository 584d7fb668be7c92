/*
 * Provides a base page hosting one ExtendedWebView that fills the screen, with a hidden activity
 * indicator layered over it. On the first Appearing event it unlocks the WebView property and
 * registers callbacks that let page JavaScript open a URL in the device browser and show or hide
 * the indicator. It then calls the subclass's OnInitializeWebViewAsync. While shown, the page
 * publishes its view through App.WebView and clears it on leaving if it is still the published
 * one.
 */
using DorteTia.Mobile;
using DorteTia.Mobile.Application;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;

namespace MideTec.Views
{
    public abstract class WebViewPage : ContentPage
    {
        ExtendedWebView _webView;
        ActivityIndicator _busyIndicator;
        /// <summary>
        /// Stays false until the first Appearing event; until then the WebView getter throws, so
        /// subclasses may use WebView only from OnInitializeWebViewAsync onward.
        /// </summary>
        private bool _canUseWebView = false;

        /// <summary>
        /// This method will be called as soon as the web view is appearing. The method occurs after view is been initialized so WebView property can be used. 
        /// </summary>
        /// <param name="webView"></param>
        protected abstract void OnInitializeWebViewAsync(ExtendedWebView webView);

        AbsoluteLayout _absoluteLayout;

        /// <summary>
        /// Content layout of view. Using it as Content might lead to page invalidate
        /// </summary>
        protected AbsoluteLayout Layout { get { return _absoluteLayout; } }

        /// <summary>
        /// Content of webview
        /// </summary>
        protected ExtendedWebView WebView
        {
            get
            {
                if (!_canUseWebView)
                    throw new Exception("Sequence error. Use Webview property in OnInitialize method.");

                return _webView;
            }
            private set { _webView = value; }
        }

        public WebViewPage()
        {
            _webView = new ExtendedWebView();

            _webView.VerticalOptions = LayoutOptions.FillAndExpand;
            _webView.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Create layout
            _absoluteLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Bounds (0, 0, 1, 1) with all flags proportional make the view cover the whole
            // layout. The indicator gets the same bounds and is added later, so it draws on top.
            AbsoluteLayout.SetLayoutFlags(_webView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_webView, new Rectangle(0, 0, 1, 1));
            _absoluteLayout.Children.Add(_webView);

            _busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 1,
                Color = Color.Gray,
                IsVisible = false
            };

            AbsoluteLayout.SetLayoutFlags(_busyIndicator, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_busyIndicator, new Rectangle(0, 0, 1, 1));
            _absoluteLayout.Children.Add(_busyIndicator);

            base.Content = _absoluteLayout;

            Appearing += WebViewPage_Appearing;
        }

        /// <summary>
        /// The web view is also given the page's allocated width and height as explicit size
        /// requests.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            _webView.WidthRequest = width;
            _webView.HeightRequest = height;
        }

        void WebViewPage_Appearing(object sender, EventArgs e)
        {
            // The guard makes initialization run once per page instance, even though Appearing
            // fires each time the page is shown.
            if (!_canUseWebView)
            {
                // Set before the calls below because the WebView getter throws while it is false.
                _canUseWebView = true;

                WebView.RegisterCallback("openDeviceBrowser", OpenDeviceBrowserCallBack);
                WebView.RegisterCallback("showBusyIndicator", ShowBusyIndicatorCallBack);
                WebView.RegisterCallback("hideBusyIndicator", HideBusyIndicatorCallBack);

                OnInitializeWebViewAsync(_webView);
            }
        }

        protected override void OnAppearing()
        {
            App.WebView = _webView;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Cleared only while it still refers to this page's view, so a page that has appeared
            // since keeps its reference.
            if (App.WebView == _webView)
                App.WebView = null;

            base.OnDisappearing();
        }

        void OpenDeviceBrowserCallBack(string url)
        {
            // All javascript link with open device browser class are opening in external browser
            // Very usefull for social network, or email sender.
            //Per le versioni più recenti di OS sopra la 26 bisogna usare le essentials per farlo
            Launcher.TryOpenAsync(new Uri(url));
        }

        void ShowBusyIndicatorCallBack(string arg = null)
        {
            ShowBusyIndicator();
        }

        void HideBusyIndicatorCallBack(string arg = null)
        {
            HideBusyIndicator();
        }

        protected void ShowBusyIndicator()
        {
            // Posted to the main thread so it can be called from any thread; disabling Content
            // blocks input to the whole layout while busy.
            Device.BeginInvokeOnMainThread(() =>
            {
                _busyIndicator.IsVisible = true;
                _busyIndicator.IsRunning = true;
                _busyIndicator.IsEnabled = true;
                Content.IsEnabled = false;
                IsBusy = true;
            });
        }

        protected void HideBusyIndicator()
        {
            // Undoes each step of ShowBusyIndicator, re-enabling the content first.
            Device.BeginInvokeOnMainThread(() =>
            {
                Content.IsEnabled = true;
                _busyIndicator.IsVisible = false;
                _busyIndicator.IsRunning = false;
                _busyIndicator.IsEnabled = false;
                IsBusy = false;
            });
        }

    }

}
