using System.Collections.Generic;
using DorteTia.Mobile;
using DorteTia.Mobile.Model;
using DorteTia.Mobile.Views;
using Xamarin.Forms;

namespace RemoteAngelFleet
{
    /// <summary>
    /// Receives the navigation commands and events dispatched through ApplicationManager, and
    /// holds the side-menu page whose detail shows the app's pages.
    /// </summary>
    public abstract class BaseNavigationController
    {
        protected BaseNavigationController()
        {
            ApplicationManager.Subscribe<NavigateCommandArgs>(OnCommand);
            ApplicationManager.Subscribe<EventCommandArgs>(OnEvent);
        }

        public NavigationMenuView NavigationView { get; private set; }

        /// <summary>
        /// Navigation runs on the main thread; from another thread it is posted there.
        /// </summary>
        public static void NavigateTo(string target, params object[] parameters)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => NavigateTo(target, parameters));
                return;
            }
            ApplicationManager.DispatchCommand(App.ApplicationManager, new NavigateCommandArgs(target, parameters));
        }

        public static void Notify(string eventName, params object[] parameters)
        {
            ApplicationManager.DispatchCommand(App.ApplicationManager, new EventCommandArgs(eventName, parameters));
        }

        protected abstract void OnCommand(object sender, NavigateCommandArgs args);

        protected abstract void OnEvent(object sender, EventCommandArgs e);

        /// <summary>
        /// Builds the side-menu page with these commands; its detail starts on an empty page.
        /// </summary>
        protected void Initialize(List<UICommand> commands, bool setMainPage, ListView listView)
        {
            NavigationView = new NavigationMenuView(new ContentPage(), commands, listView);
            if (setMainPage)
                App.SetMainPage(NavigationView);
        }

        /// <summary>
        /// The page on top of the side-menu page's detail.
        /// </summary>
        public Page GetCurrentPage()
        {
            return (NavigationView?.Detail as NavigationPage)?.CurrentPage;
        }

        public void Unregister()
        {
            ApplicationManager.Unsubscribe<NavigateCommandArgs>(OnCommand);
            ApplicationManager.Unsubscribe<EventCommandArgs>(OnEvent);
        }
    }
}
