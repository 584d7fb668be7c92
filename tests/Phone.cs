using System;
using System.IO;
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
        /// <summary>Starts the app's launcher activity; with freshData the app's files folder is new and empty.</summary>
        public static void Launch(bool freshData = true)
        {
            if (freshData)
                StandIn.Device.FilesDir = Path.Combine(Path.GetTempPath(), "midetec-test-" + Guid.NewGuid().ToString("N"));
            var before = Ui.Run(() => Application.Current);
            Ui.Run(() => Android.App.Application.Context.StartActivity(typeof(MideTec.Droid.StartActivity)));
            Ui.WaitUntil(() => Application.Current != before && Application.Current is MideTec.App, what: "the app to load");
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

        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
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
