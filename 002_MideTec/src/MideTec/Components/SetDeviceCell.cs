/*
 * Builds a list row that shows a device image, an ID and a licence plate from the bound item, plus
 * a switch bound to the item's SettingStatus and Enabled values. All rows share static fields.
 * Each constructor refreshes the current device page and user profile, and overwrites _switcher
 * with its own switch. When a switch is toggled, and the list has items and is not being searched,
 * the handler marks the page busy and acts on the page's CommandId. Command 6 sends a privacy
 * request for the toggled item, and any other command goes to a credits alert.
 */
using DorteTia.Mobile;
using MideTec.Models;
using MideTec.Resources.Colors;
using MideTec.Services.Business;
using Alrifen.Mobile.SignalR;
using System;
using Xamarin.Forms;
using MideTec.Views;
using Alrifen.InfoSmartCity.Common.Model.Integration;

namespace MideTec.Components
{
    public class SetDeviceCell
        : ViewCell
    {
        static MideTec.Models.SetDeviceItem _switchedItem = new MideTec.Models.SetDeviceItem();
        /// <summary>
        /// Read again by each new row, so rows follow the user signed in now.
        /// </summary>
        static Alrifen.InfoSmartCity.Common.Model.Integration.UserProfile _user = Services.Business.MideTec.GetUserProfile();
        /// <summary>
        /// Set once when the type is first used, then replaced by every constructor call, so the
        /// toggle handler uses whichever page the latest row stored.
        /// </summary>
        static Views.SetDevicePage _setDevicePage = NavigationController.GetDevicePage();
        /// <summary>
        /// This holds only the most recently built row's switch, so the toggle handler works from
        /// sender instead.
        /// </summary>
        private static ListSwitch _switcher;
        /// <summary>
        /// Refreshed on each toggle before the guard checks it.
        /// </summary>
        private static int _listCount;

        public SetDeviceCell()
        {
            // Each mode gets a page of its own, so every new row takes the page now shown.
            _setDevicePage = NavigationController.GetDevicePage();
            _user = Services.Business.MideTec.GetUserProfile();

            var img = new Image()
            {
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
                
            img.SetBinding(Image.SourceProperty, "ImageSource");

            var id = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.FromHex(Colors.LabelTextColor)
            };

            // The row shows the resource label, then ": ", then the item's IconText.
            id.SetBinding(Label.TextProperty, new Binding("IconText", stringFormat: global::Resources.MideTecResources.IdListItemLabel + ": {0}"));           

            var licensePlate = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.FromHex(Colors.LabelTextColor)
            };

            licensePlate.SetBinding(Label.TextProperty, new Binding("LicensePlate", stringFormat: global::Resources.MideTecResources.LicensePlateListItemLabel + ": {0}"));

            _switcher = new ListSwitch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Opacity = 1,

            };

            // IsToggled follows SettingStatus and IsEnabled follows Enabled, so item data decides
            // both the switch state and whether it can be tapped.
            _switcher.SetBinding(Switch.IsToggledProperty, new Binding("SettingStatus"));
            _switcher.SetBinding(Switch.IsEnabledProperty, new Binding("Enabled"));
            // Binding "." stores the whole row item on the switch, which lets the handler find the
            // toggled item.
            _switcher.SetBinding(ListSwitch.SetDeviceItemProperty, ".");

            var imageStack = DorteTia.Mobile.App.GetStackContainer(new View[] { img });
            imageStack.Orientation = StackOrientation.Vertical;
            imageStack.HorizontalOptions = LayoutOptions.Start;
            imageStack.WidthRequest = 50;
            imageStack.Padding = new Thickness(10, 10, 10, 10);

            var labelStack = DorteTia.Mobile.App.GetStackContainer(new View[] { id, licensePlate });
            labelStack.Orientation = StackOrientation.Vertical;
            labelStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            labelStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            labelStack.Padding = new Thickness(10, 10, 10, 10);

            var switchStack = DorteTia.Mobile.App.GetStackContainer(new View[] { _switcher });
            switchStack.Orientation = StackOrientation.Vertical;
            switchStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            switchStack.HorizontalOptions = LayoutOptions.End;
            switchStack.Padding = new Thickness(10, 10, 10, 10);
                        
            var parentStack = DorteTia.Mobile.App.GetStackContainer(new View[] { imageStack, labelStack, switchStack });
            parentStack.Orientation = StackOrientation.Horizontal;
            parentStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            parentStack.Padding = new Thickness(10, 10, 0, 10);

            // Each row subscribes its own switch, so replacing the static _switcher does not
            // change which switch raises the event.
            _switcher.Toggled += Switch_Toggled;

            View = parentStack;
        }


        async  void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // CommandId selects the branch below, and the same value is sent in the privacy
            // request.
            var id = _setDevicePage.CommandId;
            var proxy =Alrifen.Mobile.SignalR.SignalRClient.GetHubProxy; 

            _listCount = MideTec.Views.SetDevicePage.DeviceListCount();
            var selectedListSwitch = (ListSwitch)sender;
            var selectedItem = selectedListSwitch.SetDeviceItem;
            // When there is no item, the list is empty, or a search is running, nothing is sent
            // and the switch keeps its new position.
            if (selectedItem != null && _listCount > 0 && !_setDevicePage.IsSearching)
            {
                _setDevicePage.SetListVisibility();
                // IsBusy is cleared after the switch statement. In the default branch the alert
                // call is not awaited, so busy ends as soon as that call returns.
                _setDevicePage.IsBusy = true;
                switch (id)
                {
                    case 6: /*private tracking*/
                        // Disabled so a second tap cannot send another privacy request; a failed
                        // request enables it again, and otherwise only the Enabled binding can.
                        selectedListSwitch.IsEnabled = false;
                        var setPrivacyModel = new SetPrivacyRequestModel
                        {
                            CommandId = id,
                            VehicleId = selectedItem.ID,
                            Enabled = selectedItem.SettingStatus
                        };

                        var result = await Services.Business.MideTec.SetPrivacy(setPrivacyModel);
                        // A null response is handled the same as a false Result, and the error
                        // alert is shown on the current device page.
                        if (result == null || !result.Result)
                        {
                            selectedListSwitch.IsEnabled = true;
                            MideTec.Views.AlertHelper.ConnectionErrorAlert(_setDevicePage);
                        }

                        break;
                    default:
                        // The alert receives the customer ID, the item, the command and the switch
                        // itself, so it can act on that row's switch.
                        MideTec.Views.AlertHelper.GetCreditsAlert(_setDevicePage, _user.CustomerId, selectedItem, id, selectedListSwitch);
                        break;
                }
                _setDevicePage.IsBusy = false;
                _setDevicePage.SetListVisibility();
            }
        }
    }
}
