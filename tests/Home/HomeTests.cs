/*
 * Drives the home page and the side menu as a signed-in user would. SignedIn launches the app and
 * signs in through LoginTests, and Select opens the menu and picks a command by its key. The tests
 * check which menu titles and home page features a user gets and which pages they open. Menu and
 * MenuCommands read the live menu from the navigation view's master panel again on every access.
 * The home page's features are read from the script calls its web view received, by parsing the
 * JSON argument of enableFeatures.
 */
using System.Collections.Generic;
using System.Linq;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.Model;
using DorteTia.Mobile.Views;
using MideTec.Tests.Login;
using MideTec.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace MideTec.Tests.Home
{
    public class HomeTests
    {
        public static ListView Menu => Ui.Run(() => ((MenuPanel)App.NavigationController.NavigationView.Master).MenuListView);

        /// <summary>
        /// ToList takes a copy at the time of reading, so a later menu refresh does not change a
        /// list the test already holds.
        /// </summary>
        public static List<UICommand> MenuCommands => Ui.Run(() => ((IEnumerable<UICommand>)Menu.ItemsSource).ToList());

        /// <summary>The user opens the side menu and taps the entry with this key.</summary>
        public static void Select(string key)
        {
            var menu = Menu;
            // The menu is opened first, as a user would open it; the first test checks that
            // choosing an entry closes it again.
            Ui.Run(() => App.NavigationController.NavigationView.IsPresented = true);
            // First throws when no command has the key, so selecting a command the user lacks
            // fails the test here.
            Ui.Run(() => menu.SelectedItem = ((IEnumerable<UICommand>)menu.ItemsSource).First(c => c.Key == key));
        }

        /// <summary>Launches the app and signs in; the home page is on screen after.</summary>
        public static HomePage SignedIn(string username = "mario.rossi")
        {
            Phone.Launch();
            LoginTests.SignIn(username, "fleet2024", rememberMe: false);
            // Waits for the HomePage whose grandparent is the navigation view, the one shown
            // inside the menu layout, and not any other HomePage instance.
            return Phone.WaitFor<HomePage>(page => page.Parent?.Parent == App.NavigationController.NavigationView);
        }

        [Fact]
        public void The_menu_and_the_home_page_offer_the_users_features_and_open_their_pages()
        {
            var home = SignedIn();
            var webView = Phone.Find<ExtendedWebView>(home);
            // Features reach the page as a script call, so the test waits for that call before it
            // reads the menu and parses the call.
            Ui.WaitUntil(() => webView.ScriptCalls.Any(s => s.StartsWith("enableFeatures(")), what: "the features");

            Assert.Equal(new[] { "LOCALIZE", "VEHICLE LIST", "REPORTING", "Services", "Deadlines", "Stop", "Service", "Anti-theft", "PRIVACY", "HOME", "LOG OUT", "CREDITS" },
                MenuCommands.Select(c => c.Title));
            // The call text is cut down to its JSON argument: in "enableFeatures([...]);" the
            // prefix is removed and the trailing ';' and ')' characters are trimmed, which leaves
            // "[...]" for JArray.Parse.
            var features = JArray.Parse(Ui.Run(() => webView.ScriptCalls.First(s => s.StartsWith("enableFeatures("))).Substring("enableFeatures(".Length).TrimEnd(';', ')'));
            Assert.Equal(new[] { "FLEETMANAGEMENT", "VEHICLESLISTTRACKING", "VEHICLESLISTREPORT", "VEHICLESMAINTENANCE", "SCHEDULED_EVENT", "VEHICLESLISTENGINELOCK", "VEHICLESLISTSERVICE", "PARKING_PROTECTION", "PRIVACY" },
                features.Select(f => (string)f["ClickCommand"]));
            Assert.Single(webView.ScriptCalls, s => s.StartsWith("setLanguage("));

            // The menu's first templated row must draw its icon from the first command's path and
            // must have produced a snapshot.
            var row = Ui.Run(() => (ViewCell)((ITemplatedItemsView<Cell>)Menu).TemplatedItems[0]);
            var icon = Phone.Find<Alrifen.Mobile.Utilities.SvgDrawer>(row.View);
            Assert.Equal(MenuCommands[0].Icon, icon.PathStr);
            Assert.NotNull(icon.Snapshot);

            Select("VEHICLESLISTTRACKING");
            Phone.WaitFor<VehiclesListPage>();
            Assert.False(Ui.Run(() => App.NavigationController.NavigationView.IsPresented));

            Select("HOMEPAGE");
            Phone.WaitFor<HomePage>();
            // The page script can also navigate: a menuCommand message carrying a feature code
            // opens that feature's page.
            Ui.Run(() => webView.MessageReceived("menuCommand", "FLEETMANAGEMENT"));
            Phone.WaitFor<FleetManagementPage>();
        }
    
        [Fact]
        public void A_menu_page_already_in_the_stack_comes_on_screen_as_the_menu_set_it()
        {
            SignedIn();
            // The list page is opened in report mode and then left for the credits page, so it is
            // already in the stack when tracking is chosen.
            Select("VEHICLESLISTREPORT");
            Phone.WaitFor<VehiclesListPage>();
            Select("CREDITSPAGE");
            Phone.WaitFor<CreditsPage>();

            Select("VEHICLESLISTTRACKING");
            var list = Phone.WaitFor<VehiclesListPage>();
            // Title and mode must match the tracking entry, not the report entry the page was
            // first opened with.
            Assert.Equal(global::Resources.MideTecResources.VehiclesListBarTitle, Ui.Run(() => list.Title));
            Assert.Equal(NavigationController.VehicleMode.Tracking, Ui.Run(() => list.VehicleMode));
        }

        [Theory]
        [InlineData("luca.bianchi", "LOCALIZE,VEHICLE LIST,REPORTING,Services,HOME,LOG OUT,CREDITS", "FLEETMANAGEMENT,VEHICLESLISTTRACKING,VEHICLESLISTREPORT,VEHICLESMAINTENANCE")]
        [InlineData("anna.ferri", "HOME,LOG OUT,CREDITS", "")]
        public void A_user_sees_the_commands_of_the_codes_held_and_the_home_page_leaves_off_AUTH(string username, string menu, string features)
        {
            SignedIn(username);

            // Titles and feature codes are compared as comma-joined strings, so a user with no
            // feature codes gives an empty string.
            Assert.Equal(menu, string.Join(",", MenuCommands.Select(c => c.Title)));
            Assert.Equal(features, string.Join(",", Ui.Run(() => App.NavigationController.GetHomePageFeatures()).Select(f => f.ClickCommand)));
        }

        [Fact]
        public void A_command_without_roles_shows_once_and_codes_with_TRACKING_unlock_nothing()
        {
            SignedIn();
            Ui.Run(() =>
            {
                // The command list is private, so reflection reaches it to add two commands, and
                // RefreshNavigationMenu then rebuilds the menu from the list.
                var commands = (List<UICommand>)typeof(NavigationController).GetField("_navigationCommands", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App.NavigationController);
                commands.Add(new UICommand { Key = "CONSUMPTIONINPUT", Title = "Everyone" });
                commands.Add(new UICommand { Key = "VEHICLESLISTMAP", Title = "Tracking", Roles = new[] { "GPS_TRACKING" } });
                App.NavigationController.RefreshNavigationMenu(false);
            });

            // A command without roles appears exactly once, while the one that needs GPS_TRACKING
            // is hidden from both the menu and the home page features.
            Assert.Single(MenuCommands, c => c.Title == "Everyone");
            Assert.DoesNotContain(MenuCommands, c => c.Title == "Tracking");
            var features = Ui.Run(() => App.NavigationController.GetHomePageFeatures());
            Assert.Single(features, f => f.ClickCommand == "CONSUMPTIONINPUT");
            Assert.DoesNotContain(features, f => f.ClickCommand == "VEHICLESLISTMAP");
        }
    }
}
