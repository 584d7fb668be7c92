/*
 * Builds a two-tab page, the vehicle service list from NavigationController and a new deadlines
 * list, under a navigation bar.
 */
using Resources;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace MideTec.Views
{
    public class MaintenancesAndDeadlinesPage : TabbedPage
    {
        public MaintenancesAndDeadlinesPage()
        {
            // On Android, tabs change only by tapping their headers, not by swiping.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(On<Android>(), false);

            Title = MideTecResources.VehiclesListBarTitle;
            NavigationPage.SetHasNavigationBar(this,true);
            Children.Add(NavigationController.GetVehiclesServiceListPage());
            Children.Add(new DeadlinesListPage());
        }
    }
}
