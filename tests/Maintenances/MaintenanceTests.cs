/*
 * Drives the vehicle-maintenance screens the way a user would and checks what the list and detail
 * pages show. Each test starts at OpenVehicle, which signs in, opens the vehicles list, waits for
 * its four rows and taps one plate. From there a test either adds a maintenance from the toolbar,
 * opens a row with OpenMaintenance, or refreshes the list while the server is down. After a change
 * is saved, WaitForList waits for the list to show it, pulling the list to refresh if needed.
 * Item, Icon, Tap and Dialogs locate rows, SVG icons and the completion dialog by description,
 * icon path or type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alrifen.Mobile.Utilities;
using MideTec.Tests.Home;
using MideTec.Views;
using Xamarin.Forms;
using Xunit;

namespace MideTec.Tests.Maintenances
{
    public class MaintenanceTests
    {
        /// <summary>Signed in, the maintenances of the vehicle with this plate on screen.</summary>
        private static VehicleMaintenancesListPage OpenVehicle(string plate, Action<VehiclesMaintenanceListPage> atVehicles = null)
        {
            // The vehicles list must hold exactly four rows before atVehicles runs, so the
            // callback always sees the loaded list and never an empty one.
            HomeTests.SignedIn();
            HomeTests.Select("VEHICLESMAINTENANCE");
            var vehicles = Phone.WaitFor<VehiclesMaintenanceListPage>();
            Ui.WaitUntil(() => Phone.Rows<VehiclesMaintenanceItem>(vehicles).Count == 4, what: "the vehicles");
            atVehicles?.Invoke(vehicles);
            // TapRow taps the first row whose plate matches; if none matches, FindIndex passes -1
            // to the tap.
            Phone.TapRow<VehiclesMaintenanceItem>(vehicles, v => v.LicensePlate == plate);
            var page = Phone.WaitFor<VehicleMaintenancesListPage>();
            // Waiting for at least one row keeps Item from reading an empty list that has not
            // loaded yet.
            Ui.WaitUntil(() => Phone.Rows<VehicleMaintenanceItem>(page).Count > 0, what: "the maintenances");
            return page;
        }

        /// <summary>
        /// FirstOrDefault returns null for a missing description, which the WaitForList conditions
        /// below use to tell that a row has been added or removed.
        /// </summary>
        private static VehicleMaintenanceItem Item(Page page, string description) => Phone.Rows<VehicleMaintenanceItem>(page).FirstOrDefault(m => m.Descrizione == description);

        [Fact]
        public void A_maintenance_added_to_a_vehicle_is_listed_with_its_km_and_days_left()
        {
            var list = OpenVehicle("AB123CD");
            Assert.Equal("Services - AB123CD", Ui.Run(() => list.Title));

            // The list page has a single toolbar item, and activating it opens a blank detail page
            // for a new maintenance.
            Ui.Run(() => ((IMenuItemController)list.ToolbarItems.Single()).Activate());
            var detail = Phone.WaitFor<MaintenanceDetailPage>();
            var expiry = DateTime.Today.AddDays(20);
            Ui.Run(() =>
            {
                var type = Phone.Descendants(detail).OfType<Picker>().Single();
                // IndexOf gives -1 if "Tyres" is not among the picker's items, which leaves the
                // picker with no selection.
                type.SelectedIndex = type.Items.IndexOf("Tyres");
                Phone.Descendants(detail).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr).Text = "Winter tyres";
                // First, not Single: the Entry taken is the earliest in tree order that carries
                // the km placeholder.
                Phone.Descendants(detail).OfType<Entry>().First(e => e.Placeholder == global::Resources.MideTecResources.KmListItemSuffix).Text = "8000";
                Phone.Descendants(detail).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().NullableDate = expiry;
                // Offsets laid out in the grid's second row are ticked too.
                foreach (var text in new[] { "1000 " + global::Resources.MideTecResources.KmListItemSuffix, "15 " + global::Resources.MideTecResources.DaysStr })
                {
                    var label = Phone.Descendants(detail).OfType<Label>().Single(l => l.Text == text);
                    // The checkbox for an offset is the grid child placed just before its label,
                    // so the label's index minus one finds it.
                    var grid = (Grid)label.Parent;
                    ((Alrifen.Mobile.Controls.CustomCheckbox)grid.Children[grid.Children.IndexOf(label) - 1]).Checked = true;
                }
            });
            Phone.Press(detail, global::Resources.MideTecResources.SaveStr);

            Phone.WaitFor<VehicleMaintenancesListPage>();
            // WaitForList falls back to a pull-to-refresh when the save and the reload race.
            Phone.WaitForList(list, () => Item(list, "Winter tyres") != null, "the new maintenance");
            var added = Item(list, "Winter tyres");
            // 8000 is the value typed as km left, and 128000 is 120000 more, so this assertion
            // depends on the distance seeded for AB123CD.
            Assert.Equal(8000, added.KilometriRestanti);
            Assert.Equal(128000, added.KilometriScadenza);
            // expiry is midnight 20 days ahead, but the count is taken from DateTime.Now. At 10:00
            // it is 19.58 days and rounds to 20. At 15:00 it is 19.375 and rounds to 19.
            Assert.Equal(Convert.ToInt32((expiry - DateTime.Now).TotalDays).ToString(), added.GiorniRestanti);
            // Only 1000 km and 15 days were ticked, so 500 km and 7 days must already be selected
            // on a new form.
            Assert.Equal("KM:500,1000 DD:7,15", $"KM:{string.Join(",", added.PreAllarmi.KM)} DD:{string.Join(",", added.PreAllarmi.DD)}");
        }

        [Fact]
        public void Overdue_maintenances_are_counted_per_vehicle_and_ranked_expired_first()
        {
            // The callback checks the vehicles list before a row is tapped: AB123CD comes first
            // with two alerts and every other vehicle has none.
            var list = OpenVehicle("AB123CD", vehicles =>
            {
                var rows = Phone.Rows<VehiclesMaintenanceItem>(vehicles);
                Assert.Equal("AB123CD", rows[0].LicensePlate);
                Assert.Equal(2, rows[0].NumberOfAlerts);
                Assert.All(rows.Skip(1), v => Assert.Equal(0, v.NumberOfAlerts));
            });

            // Filtering to the four seeded descriptions keeps the list order, so the next
            // assertion checks the ranking and not just which rows are present.
            var seeded = Phone.Rows<VehicleMaintenanceItem>(list).Where(m => new[] { "Oil change", "Revision", "Tyres", "Brakes check" }.Contains(m.Descrizione)).ToList();
            Assert.Equal(new[] { "Oil change", "Revision", "Tyres", "Brakes check" }, seeded.Select(m => m.Descrizione));
            // The two expired rows are red, the third takes the app's WarningColor and the fourth
            // its PrimaryColor, both read from the app's colour table.
            Assert.Equal(new[] { Color.Red, Color.Red, Color.FromHex(Phone.AppResource("Colors.Colors", "WarningColor")), Color.FromHex(Phone.AppResource("Colors.Colors", "PrimaryColor")) }, seeded.Select(m => m.Colore));
            // A negative value means the first row is 500 km past its limit.
            Assert.Equal(-500, seeded[0].KilometriRestanti);

            // Clearing the date hides the clear button, not the trash, and the page names the vehicle's brand.
            var brakes = OpenMaintenance(list, "Brakes check");
            // The clear button is the only Button in the layout that holds the date picker.
            var clear = Ui.Run(() => ((Layout<View>)Phone.Descendants(brakes).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().Parent).Children.OfType<Button>().Single());
            Ui.Run(() => ((IButtonController)clear).SendClicked());
            Assert.False(Ui.Run(() => clear.IsVisible));
            Assert.True(Ui.Run(() => Icon(brakes, Phone.AppResource("SvgIcons.SvgIcons", "TrashBucketIcon")).IsVisible));
            Assert.Contains("Iveco", Ui.Run(() => Phone.Descendants(brakes).OfType<Label>().Select(l => l.Text).ToList()));
            Ui.Run(() => brakes.Navigation.PopAsync());
            Phone.WaitFor<VehicleMaintenancesListPage>();

            Ui.Run(() => Phone.Find<SearchBar>(list).Text = "brak");
            Assert.Equal(new[] { "Brakes check" }, Phone.Rows<VehicleMaintenanceItem>(list).Select(m => m.Descrizione));
        }

        [Fact]
        public void Without_the_server_the_maintenance_and_deadline_lists_show_the_connection_error()
        {
            var list = OpenVehicle("AB123CD");
            // All three screens are checked inside this one block while Fleet.Down is in effect.
            using (Fleet.Down())
            {
                // Pulling the list to refresh makes the page call the server, and that call is
                // what raises the error alert.
                Ui.Run(() => ((IListViewController)Phone.Descendants(list).OfType<ListView>().Single()).SendRefreshing());
                ConnectionError();
                Ui.Run(() => list.Navigation.PopAsync());
                Phone.WaitFor<VehiclesMaintenanceListPage>();
                ConnectionError();
                HomeTests.Select("SCHEDULED_EVENT");
                Phone.WaitFor<DeadlinesListPage>();
                ConnectionError();
            }
        }

        private static void ConnectionError()
        {
            Assert.Equal(global::Resources.MideTecResources.ComunicationErrorTitle, Phone.WaitForAlert().Title);
            // Answering clears Screen.Alert. Without it, the next WaitForAlert would return at
            // once on this same alert.
            Ui.Run(() => Xamarin.Forms.Platform.Android.Screen.Answer(true));
        }

        private static MaintenanceDetailPage OpenMaintenance(VehicleMaintenancesListPage list, string description)
        {
            Phone.TapRow<VehicleMaintenanceItem>(list, m => m.Descrizione == description);
            // The condition waits for the detail page with the edit title, which tells an opened
            // row from a new maintenance.
            return Phone.WaitFor<MaintenanceDetailPage>(page => Ui.Run(() => page.Title) == global::Resources.MideTecResources.ModifyStr);
        }

        /// <summary>
        /// The completion dialog is matched by its runtime type name, so any Frame subclass named
        /// CompleteDialog counts.
        /// </summary>
        private static List<Frame> Dialogs(Page page) => Phone.Descendants(page).OfType<Frame>().Where(f => f.GetType().Name == "CompleteDialog").ToList();

        /// <summary>
        /// Single throws unless the icon has exactly one gesture recognizer, which here must be a
        /// TapGestureRecognizer.
        /// </summary>
        private static void Tap(SvgDrawer icon) => Ui.Run(() => ((TapGestureRecognizer)icon.GestureRecognizers.Single()).SendTapped(icon));

        private static SvgDrawer Icon(Page page, string path) => Ui.Run(() => Phone.Descendants(page).OfType<SvgDrawer>().Single(d => d.PathStr == path));

        [Fact]
        public void A_maintenance_is_modified_deleted_completed_or_repeated()
        {
            var list = OpenVehicle("GH012IL");

            var detail = OpenMaintenance(list, "Seats");
            Ui.Run(() => Phone.Descendants(detail).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr).Text = "Seat covers");
            Phone.Press(detail, global::Resources.MideTecResources.SaveStr);
            Phone.WaitForList(list, () => Item(list, "Seat covers") != null && Item(list, "Seats") == null, "the modified maintenance");

            detail = OpenMaintenance(list, "Wipers");
            Tap(Icon(detail, Phone.AppResource("SvgIcons.SvgIcons", "TrashBucketIcon")));
            Phone.Press(detail, global::Resources.MideTecResources.DeleteStr);
            // Requiring Lights to still be present, with the list on screen, proves the list
            // reloaded with data and not that it is simply empty.
            Phone.WaitForList(list, () => Phone.Page == list && Item(list, "Wipers") == null && Item(list, "Lights") != null, "the deleted maintenance gone");

            detail = OpenMaintenance(list, "Lights");
            // The due date is read before the dialog opens, so a cancel can be checked against it.
            var due = Ui.Run(() => Phone.Descendants(detail).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().NullableDate);
            Tap(Icon(detail, Phone.AppResource("SvgIcons.SvgIcons", "CompleteActionIcon")));
            // This Repeat press opens the dialog, whose date picker is then changed.
            Phone.Press(detail, global::Resources.MideTecResources.RepeatStr);
            Ui.Run(() => Phone.Descendants(Dialogs(detail).Single()).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().Date = due.Value.AddDays(100));
            Phone.Press(detail, global::Resources.MideTecResources.CancelString);
            // A date picked in a cancelled dialog is dropped, and the dialog opened again is the only one.
            Assert.Equal(due, Ui.Run(() => MaintenanceDetailPage.Maintenance.DataScadenza));
            Tap(Icon(detail, Phone.AppResource("SvgIcons.SvgIcons", "CompleteActionIcon")));
            // A fresh tap on the complete icon must leave exactly one dialog, so a cancelled
            // dialog is not left stacked underneath.
            Assert.Single(Ui.Run(() => Dialogs(detail)));
            Phone.Press(detail, global::Resources.MideTecResources.CompleteStr);
            Phone.WaitForList(list, () => Phone.Page == list && Item(list, "Lights") == null && Item(list, "Coolant") != null, "the completed maintenance gone");

            detail = OpenMaintenance(list, "Coolant");
            Tap(Icon(detail, Phone.AppResource("SvgIcons.SvgIcons", "CompleteActionIcon")));
            Phone.Press(detail, global::Resources.MideTecResources.RepeatStr);
            // The first Repeat press opens the dialog and the second confirms it.
            Phone.Press(detail, global::Resources.MideTecResources.RepeatStr);
            // The null-conditional keeps the condition false, not throwing, while Coolant is
            // briefly missing during the reload.
            Phone.WaitForList(list, () => Phone.Page == list && Item(list, "Coolant")?.KilometriRestanti == 32000, "the repeated maintenance");
            Assert.Equal(342000, Item(list, "Coolant").KilometriScadenza);

            // Days left are read before the repeat so the new value can be compared: if days is
            // 10, the wait looks for "40".
            var days = int.Parse(Item(list, "Seat covers").GiorniRestanti);
            detail = OpenMaintenance(list, "Seat covers");
            Tap(Icon(detail, Phone.AppResource("SvgIcons.SvgIcons", "CompleteActionIcon")));
            Phone.Press(detail, global::Resources.MideTecResources.RepeatStr);
            Phone.Press(detail, global::Resources.MideTecResources.RepeatStr);
            Phone.WaitForList(list, () => Phone.Page == list && Item(list, "Seat covers")?.GiorniRestanti == (days + 30).ToString(), "the repeated date");
            // Seat covers has no km limit, so repeating it moves only the date and leaves
            // KilometriScadenza null.
            Assert.Null(Item(list, "Seat covers").KilometriScadenza);
        }

        [Fact]
        public void A_maintenance_without_description_is_not_saved()
        {
            var list = OpenVehicle("CD456EF");
            var count = Phone.Rows<VehicleMaintenanceItem>(list).Count;

            Ui.Run(() => ((IMenuItemController)list.ToolbarItems.Single()).Activate());
            var detail = Phone.WaitFor<MaintenanceDetailPage>();
            // The description is cleared to empty so the save has no description to store.
            Ui.Run(() => Phone.Descendants(detail).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr).Text = "");
            Phone.Press(detail, global::Resources.MideTecResources.SaveStr);

            // The save is refused, so the detail page stays on screen instead of returning to the
            // list.
            Assert.Same(detail, Phone.Page);
            Ui.Run(() => detail.Navigation.PopAsync());
            Phone.WaitFor<VehicleMaintenancesListPage>();
            // The row count matches the count taken before, so nothing was added when the user
            // went back.
            Assert.Equal(count, Phone.Rows<VehicleMaintenanceItem>(list).Count);
        }
    }
}
