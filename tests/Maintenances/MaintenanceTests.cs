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
        private static List<T> Rows<T>(Page page) => Ui.Run(() => ((IEnumerable<T>)Phone.Descendants(page).OfType<ListView>().Single().ItemsSource).ToList());

        private static void TapRow<T>(Page page, Func<T, bool> which)
        {
            Ui.Run(() =>
            {
                var list = Phone.Descendants(page).OfType<ListView>().Single();
                ((IListViewController)list).NotifyRowTapped(((IEnumerable<T>)list.ItemsSource).ToList().FindIndex(r => which(r)), null);
            });
        }

        /// <summary>A string of the app's colour or icon tables.</summary>
        private static string AppResource(string table, string key) => new System.Resources.ResourceManager("MideTec.Resources." + table, typeof(MideTec.App).Assembly).GetString(key);

        private static void Press(Element root, string text) => Ui.Run(() => ((IButtonController)Phone.Descendants(root).OfType<Button>().Single(b => b.Text == text)).SendClicked());

        /// <summary>Signed in, the maintenances of the vehicle with this plate on screen.</summary>
        private static VehicleMaintenancesListPage OpenVehicle(string plate, Action<VehiclesMaintenanceListPage> atVehicles = null)
        {
            HomeTests.SignedIn();
            HomeTests.Select("VEHICLESMAINTENANCE");
            var vehicles = Phone.WaitFor<VehiclesMaintenanceListPage>();
            Ui.WaitUntil(() => Rows<VehiclesMaintenanceItem>(vehicles).Count == 4, what: "the vehicles");
            atVehicles?.Invoke(vehicles);
            TapRow<VehiclesMaintenanceItem>(vehicles, v => v.LicensePlate == plate);
            var page = Phone.WaitFor<VehicleMaintenancesListPage>();
            Ui.WaitUntil(() => Rows<VehicleMaintenanceItem>(page).Count > 0, what: "the maintenances");
            return page;
        }

        /// <summary>
        /// Waits for the list to show a change. The app sends a change without waiting and reloads
        /// the list at once, so the reload may come first; the user then pulls the list to refresh.
        /// </summary>
        public static void WaitForList(Page page, Func<bool> condition, string what)
        {
            try
            {
                Ui.WaitUntil(condition, 3000, what);
            }
            catch (TimeoutException)
            {
                Ui.Run(() => ((IListViewController)Phone.Descendants(page).OfType<ListView>().Single()).SendRefreshing());
                Ui.WaitUntil(condition, what: what);
            }
        }

        private static VehicleMaintenanceItem Item(Page page, string description) => Rows<VehicleMaintenanceItem>(page).FirstOrDefault(m => m.Descrizione == description);

        [Fact]
        public void A_maintenance_added_to_a_vehicle_is_listed_with_its_km_and_days_left()
        {
            var list = OpenVehicle("AB123CD");
            Assert.Equal("Services - AB123CD", Ui.Run(() => list.Title));

            Ui.Run(() => ((IMenuItemController)list.ToolbarItems.Single()).Activate());
            var detail = Phone.WaitFor<MaintenanceDetailPage>();
            var expiry = DateTime.Today.AddDays(20);
            Ui.Run(() =>
            {
                var type = Phone.Descendants(detail).OfType<Picker>().Single();
                type.SelectedIndex = type.Items.IndexOf("Tyres");
                Phone.Descendants(detail).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr).Text = "Winter tyres";
                Phone.Descendants(detail).OfType<Entry>().First(e => e.Placeholder == global::Resources.MideTecResources.KmListItemSuffix).Text = "8000";
                Phone.Descendants(detail).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().NullableDate = expiry;
            });
            Press(detail, global::Resources.MideTecResources.SaveStr);

            Phone.WaitFor<VehicleMaintenancesListPage>();
            WaitForList(list, () => Item(list, "Winter tyres") != null, "the new maintenance");
            var added = Item(list, "Winter tyres");
            Assert.Equal(8000, added.KilometriRestanti);
            Assert.Equal(128000, added.KilometriScadenza);
            Assert.Equal(Convert.ToInt32((expiry - DateTime.Now).TotalDays).ToString(), added.GiorniRestanti);
        }

        [Fact]
        public void Overdue_maintenances_are_counted_per_vehicle_and_ranked_expired_first()
        {
            var list = OpenVehicle("AB123CD", vehicles =>
            {
                var rows = Rows<VehiclesMaintenanceItem>(vehicles);
                Assert.Equal("AB123CD", rows[0].LicensePlate);
                Assert.Equal(1, rows[0].NumberOfAlerts);
                Assert.All(rows.Skip(1), v => Assert.Equal(0, v.NumberOfAlerts));
            });

            var seeded = Rows<VehicleMaintenanceItem>(list).Where(m => new[] { "Oil change", "Revision", "Tyres", "Brakes check" }.Contains(m.Descrizione)).ToList();
            Assert.Equal(new[] { "Oil change", "Revision", "Tyres", "Brakes check" }, seeded.Select(m => m.Descrizione));
            Assert.Equal(new[] { Color.Red, Color.Red, Color.FromHex(AppResource("Colors.Colors", "WarningColor")), Color.FromHex(AppResource("Colors.Colors", "PrimaryColor")) }, seeded.Select(m => m.Colore));
            Assert.Equal(-500, seeded[0].KilometriRestanti);

            Ui.Run(() => Phone.Find<SearchBar>(list).Text = "brak");
            Assert.Equal(new[] { "Brakes check" }, Rows<VehicleMaintenanceItem>(list).Select(m => m.Descrizione));
        }

        private static MaintenanceDetailPage OpenMaintenance(VehicleMaintenancesListPage list, string description)
        {
            TapRow<VehicleMaintenanceItem>(list, m => m.Descrizione == description);
            return Phone.WaitFor<MaintenanceDetailPage>(page => Ui.Run(() => page.Title) == global::Resources.MideTecResources.ModifyStr);
        }

        private static void Tap(SvgDrawer icon) => Ui.Run(() => ((TapGestureRecognizer)icon.GestureRecognizers.Single()).SendTapped(icon));

        private static SvgDrawer Icon(Page page, string path) => Ui.Run(() => Phone.Descendants(page).OfType<SvgDrawer>().Single(d => d.PathStr == path));

        [Fact]
        public void A_maintenance_is_modified_deleted_completed_or_repeated()
        {
            var list = OpenVehicle("GH012IL");

            var detail = OpenMaintenance(list, "Seats");
            Ui.Run(() => Phone.Descendants(detail).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr).Text = "Seat covers");
            Press(detail, global::Resources.MideTecResources.SaveStr);
            WaitForList(list, () => Item(list, "Seat covers") != null && Item(list, "Seats") == null, "the modified maintenance");

            detail = OpenMaintenance(list, "Wipers");
            Tap(Icon(detail, AppResource("SvgIcons.SvgIcons", "TrashBucketIcon")));
            Press(detail, global::Resources.MideTecResources.DeleteStr);
            WaitForList(list, () => Phone.Page == list && Item(list, "Wipers") == null && Item(list, "Lights") != null, "the deleted maintenance gone");

            detail = OpenMaintenance(list, "Lights");
            Tap(Icon(detail, AppResource("SvgIcons.SvgIcons", "CompleteActionIcon")));
            Press(detail, global::Resources.MideTecResources.CompleteStr);
            WaitForList(list, () => Phone.Page == list && Item(list, "Lights") == null && Item(list, "Coolant") != null, "the completed maintenance gone");

            detail = OpenMaintenance(list, "Coolant");
            Tap(Icon(detail, AppResource("SvgIcons.SvgIcons", "CompleteActionIcon")));
            Press(detail, global::Resources.MideTecResources.RepeatStr);
            Press(detail, global::Resources.MideTecResources.RepeatStr);
            WaitForList(list, () => Phone.Page == list && Item(list, "Coolant")?.KilometriRestanti == 32000, "the repeated maintenance");
            Assert.Equal(342000, Item(list, "Coolant").KilometriScadenza);
        }

        [Fact]
        public void A_maintenance_without_description_is_not_saved()
        {
            var list = OpenVehicle("CD456EF");
            var count = Rows<VehicleMaintenanceItem>(list).Count;

            Ui.Run(() => ((IMenuItemController)list.ToolbarItems.Single()).Activate());
            var detail = Phone.WaitFor<MaintenanceDetailPage>();
            Ui.Run(() => Phone.Descendants(detail).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr).Text = "");
            Press(detail, global::Resources.MideTecResources.SaveStr);

            Assert.Same(detail, Phone.Page);
            Ui.Run(() => detail.Navigation.PopAsync());
            Phone.WaitFor<VehicleMaintenancesListPage>();
            Assert.Equal(count, Rows<VehicleMaintenanceItem>(list).Count);
        }
    }
}
