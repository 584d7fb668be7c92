/*
 * Checks the deadlines list and its detail page. OpenDeadlines signs in, opens the SCHEDULED_EVENT
 * entry and waits for the seeded "Insurance renewal" row. The helpers find rows by description,
 * the description field by its placeholder and the new-deadline page by its title. The tests add a
 * deadline and check its days left, check the seeded rows' order and colours, edit and delete a
 * row, and check that a deadline without a description is not saved. After each save they wait for
 * the list to refresh before reading rows.
 */
using System;
using System.Linq;
using Alrifen.Mobile.Utilities;
using MideTec.Tests.Home;
using MideTec.Views;
using Xamarin.Forms;
using Xunit;

namespace MideTec.Tests.Maintenances
{
    public class DeadlineTests
    {
        private static DeadlinesListPage OpenDeadlines()
        {
            HomeTests.SignedIn();
            HomeTests.Select("SCHEDULED_EVENT");
            var page = Phone.WaitFor<DeadlinesListPage>();
            Ui.WaitUntil(() => Item(page, "Insurance renewal") != null, what: "the deadlines");
            return page;
        }

        /// <summary>
        /// Returns null when no row has the description, which lets the waits detect a row
        /// appearing or disappearing.
        /// </summary>
        private static DeadlineItem Item(Page page, string description) => Phone.Rows<DeadlineItem>(page).FirstOrDefault(d => d.Descrizione == description);

        /// <summary>
        /// Single requires exactly one Entry with the description placeholder on the page.
        /// </summary>
        private static Entry Description(Page page) => Ui.Run(() => Phone.Descendants(page).OfType<Entry>().Single(e => e.Placeholder == global::Resources.MideTecResources.DescriptionStr));

        private static DeadlineDetailPage Add(DeadlinesListPage list)
        {
            // The list has exactly one toolbar item, and activating it opens the add page.
            Ui.Run(() => ((IMenuItemController)list.ToolbarItems.Single()).Activate());
            // A new deadline's detail page is recognised by its title.
            return Phone.WaitFor<DeadlineDetailPage>(page => Ui.Run(() => page.Title) == global::Resources.MideTecResources.NewServiceStr);
        }

        [Fact]
        public void A_deadline_added_is_listed_with_its_days_left()
        {
            var list = OpenDeadlines();

            var detail = Add(list);
            var expiry = DateTime.Today.AddDays(30);
            Ui.Run(() =>
            {
                Phone.Descendants(detail).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().NullableDate = expiry;
                Description(detail).Text = "Fire extinguisher check";
            });
            Phone.Press(detail, global::Resources.MideTecResources.SaveStr);

            Phone.WaitFor<DeadlinesListPage>();
            Phone.WaitForList(list, () => Item(list, "Fire extinguisher check") != null, "the new deadline");
            // Days left are expected as Convert.ToInt32 of the days between the expiry at midnight
            // and now, which rounds to the nearest day: at 15:00 the gap is 29.375 days, giving
            // 29, and at 06:00 it is 29.75, giving 30.
            Assert.Equal(Convert.ToInt32((expiry - DateTime.Now).TotalDays), Item(list, "Fire extinguisher check").GiorniRestanti);
        }

        [Fact]
        public void Deadlines_are_coloured_and_ordered_by_days_left_modified_and_deleted()
        {
            var list = OpenDeadlines();
            // The three seeded rows are taken in list order; they must come in this order and be
            // red, then the warning colour, then the primary colour from the app's resources.
            var seeded = Phone.Rows<DeadlineItem>(list).Where(d => new[] { "Insurance renewal", "Road tax", "Tachograph check" }.Contains(d.Descrizione)).ToList();
            Assert.Equal(new[] { "Insurance renewal", "Road tax", "Tachograph check" }, seeded.Select(d => d.Descrizione));
            Assert.Equal(new[] { Color.Red, Color.FromHex(Phone.AppResource("Colors.Colors", "WarningColor")), Color.FromHex(Phone.AppResource("Colors.Colors", "PrimaryColor")) }, seeded.Select(d => d.Colore));
            var days = Phone.Rows<DeadlineItem>(list).Select(d => d.GiorniRestanti).ToList();
            // Days left across all rows must already be in ascending order.
            Assert.Equal(days.OrderBy(d => d), days);

            Phone.TapRow<DeadlineItem>(list, d => d.Descrizione == "Tachograph check");
            var detail = Phone.WaitFor<DeadlineDetailPage>();
            Ui.Run(() => Description(detail).Text = "Tachograph calibration");
            Phone.Press(detail, global::Resources.MideTecResources.SaveStr);
            // Waits until the list is back on screen, shows the new description and no longer
            // shows the old one.
            Phone.WaitForList(list, () => Phone.Page == list && Item(list, "Tachograph calibration") != null && Item(list, "Tachograph check") == null, "the modified deadline");

            Phone.TapRow<DeadlineItem>(list, d => d.Descrizione == "Tachograph calibration");
            // The page must be checked for null before its description field is read.
            detail = Phone.WaitFor<DeadlineDetailPage>(page => page != null && Ui.Run(() => Description(page).Text) == "Tachograph calibration");
            var trash = Ui.Run(() => Phone.Descendants(detail).OfType<SvgDrawer>().Single(d => d.PathStr == Phone.AppResource("SvgIcons.SvgIcons", "TrashBucketIcon")));
            // The trash icon is tapped through its only gesture recognizer, and then the Delete
            // button is pressed.
            Ui.Run(() => ((TapGestureRecognizer)trash.GestureRecognizers.Single()).SendTapped(trash));
            Phone.Press(detail, global::Resources.MideTecResources.DeleteStr);
            Phone.WaitForList(list, () => Phone.Page == list && Item(list, "Tachograph calibration") == null, "the deleted deadline gone");
        }

        [Fact]
        public void A_deadline_without_description_is_not_saved()
        {
            var list = OpenDeadlines();
            var count = Phone.Rows<DeadlineItem>(list).Count;

            var detail = Add(list);
            Ui.Run(() => Description(detail).Text = "No date yet");
            // Save stays disabled while no date is chosen, even when a description is filled in.
            Assert.False(Ui.Run(() => Phone.Descendants(detail).OfType<Button>().Single(b => b.Text == global::Resources.MideTecResources.SaveStr).IsEnabled));
            Ui.Run(() =>
            {
                Phone.Descendants(detail).OfType<Alrifen.Mobile.Components.CustomDatePicker>().Single().NullableDate = DateTime.Today.AddDays(3);
                Description(detail).Text = "x";
                // Once the date is set, the description is filled and then emptied, which leaves a
                // date but no description.
                Description(detail).Text = "";
            });
            Phone.Press(detail, global::Resources.MideTecResources.SaveStr);

            // Pressing Save with an empty description keeps the detail page on screen.
            Assert.Same(detail, Phone.Page);
            Ui.Run(() => detail.Navigation.PopAsync());
            Phone.WaitFor<DeadlinesListPage>();
            // Back on the list, the row count is the same as before the attempt.
            Assert.Equal(count, Phone.Rows<DeadlineItem>(list).Count);
        }
    }
}
