/*
 * Starts the app on the test main thread against a fresh, empty files directory. It then reads the
 * navigation controller's private command list by reflection to check that the commands were
 * loaded. Finally it waits until the login page becomes the main page.
 */
using System.Linq;
using DorteTia.Mobile;
using MideTec.Views;
using Xamarin.Forms;
using Xunit;

namespace MideTec.Tests.SharedApp
{
    public class AppTests
    {
        [Fact]
        public void Started_without_a_stored_profile_the_app_loads_its_commands_and_shows_login()
        {
            // A new GUID-named temp directory for each run means no files from an earlier run are
            // found at start.
            StandIn.Device.FilesDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "midetec-test-" + System.Guid.NewGuid().ToString("N"));
            Ui.Run(() =>
            {
                DependencyService.Register<ILocalize, MideTec.Droid.Localize>();
                DependencyService.Register<IGetConnectionString, MideTec.Droid.DatabasePath>();
                var app = new MideTec.App();
                Xamarin.Forms.Application.Current = app;
                app.SendStart();
            });

            // The field is private, so reflection reads it, and the read runs on the main thread
            // like the start did.
            var commands = Ui.Run(() => (System.Collections.Generic.List<DorteTia.Mobile.Model.UICommand>)typeof(NavigationController)
                .GetField("_navigationCommands", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(MideTec.App.NavigationController));
            Assert.Equal(13, commands.Count);
            Assert.Contains(commands, c => c.Key == "LOGOUT" && c.Title == "LOG OUT" && c.Roles.SequenceEqual(new[] { "AUTH" }));

            Ui.WaitUntil(() => Xamarin.Forms.Application.Current.MainPage is LoginPage, what: "the login page");
        }
    }
}
