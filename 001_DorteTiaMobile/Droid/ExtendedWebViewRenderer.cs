using System;
using System.ComponentModel;
using System.Net;
using DorteTia.Mobile.Application;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedWebView), typeof(DorteTia.Mobile.Droid.ExtendedWebViewRenderer))]

namespace DorteTia.Mobile.Droid
{
    /// <summary>
    /// Shows an ExtendedWebView in the device's web view: loads its Uri or Source, runs the
    /// scripts it sends, and reports each loaded page through OnNavigated.
    /// </summary>
    public class ExtendedWebViewRenderer : ViewRenderer<ExtendedWebView, Android.Webkit.WebView>
    {
        public ExtendedWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedWebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                e.OldElement.JavaScriptLoadRequested -= OnJavaScriptLoadRequested;
            if (e.NewElement != null)
            {
                var webView = new Android.Webkit.WebView(Context);
                webView.SetWebViewClient(new Client(this));
                SetNativeControl(webView);
                e.NewElement.JavaScriptLoadRequested += OnJavaScriptLoadRequested;
                Load();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.JavaScriptLoadRequested -= OnJavaScriptLoadRequested;
            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ExtendedWebView.UriProperty.PropertyName)
                Load();
            else if (e.PropertyName == ExtendedWebView.SourceProperty.PropertyName)
                Load(fromSource: true);
        }

        /// <summary>Loads the Uri, or the Source when it was set last or no Uri is set.</summary>
        private void Load(bool fromSource = false)
        {
            if (Element.Uri != null && !fromSource)
            {
                Element.OnNavigating(Element.Uri);
                Control.LoadUrl(Element.Uri.AbsoluteUri);
            }
            else if (Element.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
            else if (Element.Source is UrlWebViewSource url)
                Control.LoadUrl(url.Url);
        }

        private void OnJavaScriptLoadRequested(object sender, XLabs.EventArgs<string> e)
        {
            Control.EvaluateJavascript(e.Value, null);
        }

        private void OnPageFinished(string url)
        {
            Element.OnLoadFinished();
            var uri = Uri.TryCreate(url, UriKind.Absolute, out var parsed) ? parsed : null;
            Element.OnNavigated(new CookieNavigatedEventArgs
            {
                Url = url,
                NavigationMode = CookieNavigationMode.New,
                Cookies = uri != null && uri.Scheme.StartsWith("http") ? UserInfo.CookieContainer.GetCookies(uri) : new CookieCollection()
            });
        }

        private class Client : Android.Webkit.WebViewClient
        {
            private readonly ExtendedWebViewRenderer _renderer;

            public Client(ExtendedWebViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                _renderer.OnPageFinished(url);
            }
        }
    }
}
