// Stand-in for the Android device (Mono.Android): the web view reads the app's pages from its
// assets (file:///android_asset/) and keeps the scripts run on them; files, locale.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        public const string AssetRoot = "file:///android_asset/";

        private WebViewClient _client = new WebViewClient();

        public WebView(Android.Content.Context context) : base(context) { }

        public string Url { get; private set; }

        /// <summary>The page shown.</summary>
        public string Html { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        /// <summary>Loads on the main looper, as a device does after the call returns; a missing asset fails there with FileNotFoundException.</summary>
        public void LoadUrl(string url)
        {
            if (!url.StartsWith(AssetRoot, StringComparison.Ordinal))
                throw new NotSupportedException("The device has no network browser for " + url);
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", Uri.UnescapeDataString(url.Substring(AssetRoot.Length)));
            Android.OS.Looper.MainLooper.Post(() => Show(url, File.ReadAllText(path)));
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Android.OS.Looper.MainLooper.Post(() => Show(baseUrl, data));
        }

        private void Show(string url, string html)
        {
            Url = url;
            Html = html;
            Console.WriteLine("[web view] " + url);
            _client.OnPageFinished(this, url);
        }

        /// <summary>A call of a function the page does not define is an error in the page's console.</summary>
        public void EvaluateJavascript(string script, Java.Lang.Object resultCallback)
        {
            var function = Regex.Match(script, @"^\s*([A-Za-z_$][\w$]*)\s*\(");
            if (function.Success && !Regex.IsMatch(Html ?? string.Empty, @"function\s+" + Regex.Escape(function.Groups[1].Value) + @"\s*\("))
                Console.Error.WriteLine("[web view] Uncaught ReferenceError: " + function.Groups[1].Value + " is not defined");
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }

        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly string _name;

        public Locale(string name) { _name = name; }

        /// <summary>The device's language setting.</summary>
        public static Locale Default { get; set; } = new Locale("en_US");

        public override string ToString() => _name;
    }
}
