using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MideTec.Tests
{
    /// <summary>
    /// The user's phone: starts the app as its launcher does and reads what is on screen.
    /// </summary>
    public static class Phone
    {
        /// <summary>Starts the app's launcher activity in a new process; with freshData the app's files folder is new and empty.</summary>
        public static void Launch(bool freshData = true)
        {
            if (freshData)
                StandIn.Device.FilesDir = Path.Combine(Path.GetTempPath(), "midetec-test-" + Guid.NewGuid().ToString("N"));
            var before = Ui.Run(() => Application.Current);
            // A new process: the pages that NavigationController keeps are made anew.
            foreach (var field in typeof(NavigationController).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Where(f => typeof(Page).IsAssignableFrom(f.FieldType)))
                Ui.Run(() => field.SetValue(null, null));
            Ui.Run(() => Android.App.Application.Context.StartActivity(typeof(MideTec.Droid.StartActivity)));
            Ui.WaitUntil(() => Application.Current != before && Application.Current is MideTec.App, what: "the app to load");
            Ui.WaitUntil(() => Screen.Page is MideTec.Views.LoginPage || Screen.Page is MideTec.Views.HomePage, what: "the app's first page");
        }

        public static Page Page => Ui.Run(() => Screen.Page);

        /// <summary>Waits until a page of type T is on screen.</summary>
        public static T WaitFor<T>(Func<T, bool> condition = null) where T : Page
        {
            Ui.WaitUntil(() => Screen.Page is T page && (condition == null || condition(page)), what: typeof(T).Name + " on screen");
            return (T)Page;
        }

        /// <summary>Waits for an alert that has not been answered yet.</summary>
        public static AlertArguments WaitForAlert()
        {
            Ui.WaitUntil(() => Screen.Alert != null, what: "an alert");
            return Ui.Run(() => Screen.Alert);
        }

        /// <summary>The view of type T in the page shown.</summary>
        public static T Find<T>(Element root = null) where T : Element
        {
            return Ui.Run(() => Descendants(root ?? Screen.Page).OfType<T>().FirstOrDefault());
        }

        /// <summary>The items the page's list shows.</summary>
        public static List<T> Rows<T>(Page page) => Ui.Run(() => ((IEnumerable<T>)Descendants(page).OfType<ListView>().Single().ItemsSource).ToList());

        /// <summary>The user taps the first row of the page's list that matches.</summary>
        public static void TapRow<T>(Page page, Func<T, bool> which)
        {
            Ui.Run(() =>
            {
                var list = Descendants(page).OfType<ListView>().Single();
                ((IListViewController)list).NotifyRowTapped(((IEnumerable<T>)list.ItemsSource).ToList().FindIndex(r => which(r)), null);
            });
        }

        /// <summary>The user presses the button with this text.</summary>
        public static void Press(Element root, string text) => Ui.Run(() => ((IButtonController)Descendants(root).OfType<Button>().Single(b => b.Text == text)).SendClicked());

        /// <summary>
        /// Waits for the page's list to show a change. The app sends a change without waiting and
        /// reloads the list at once, so the reload may come first; the user then pulls the list to
        /// refresh.
        /// </summary>
        public static void WaitForList(Page page, Func<bool> condition, string what)
        {
            try
            {
                Ui.WaitUntil(condition, 3000, what);
            }
            catch (TimeoutException)
            {
                Ui.Run(() => ((IListViewController)Descendants(page).OfType<ListView>().Single()).SendRefreshing());
                Ui.WaitUntil(condition, what: what);
            }
        }

        /// <summary>A string of the app's colour or icon tables.</summary>
        public static string AppResource(string table, string key) => new System.Resources.ResourceManager("MideTec.Resources." + table, typeof(App).Assembly).GetString(key);

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }
}
