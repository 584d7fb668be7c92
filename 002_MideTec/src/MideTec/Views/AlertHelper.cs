/*
 * Shows the app's localized alert dialogs on a given Xamarin.Forms page using resource title,
 * message and button strings. Most helpers only display a message, while NoDataAlert returns the
 * user's choice as a task. GetCreditsAlert asks the user to confirm an engine-lock or maintenance
 * switch change, then sends the command over the shared SignalR hub, falling back to the
 * connection error alert.
 */
using System;
using System.Threading.Tasks;
using Alrifen.Mobile.SignalR;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using MideTec.Components;
using MideTec.Models;

namespace MideTec.Views
{
	public class AlertHelper
	{
		public static void ConnectionErrorAlert (Page page)
		{
		    page.DisplayAlert (global::Resources.MideTecResources.ComunicationErrorTitle,global::Resources.MideTecResources.ComunicationErrorMsg,global::Resources.MideTecResources.OkString);
		}

		public static void FailedLoginAlert (Page page){
		    page.DisplayAlert (global::Resources.MideTecResources.WrongLoginAlert,global::Resources.MideTecResources.WrongLoginInstruction,global::Resources.MideTecResources.OkString);
		}
			
		public static void WrongIntervalAlert (Page page){
		    page.DisplayAlert (global::Resources.MideTecResources.WarningTitle,global::Resources.MideTecResources.WarningIntervalMsg,global::Resources.MideTecResources.OkString);
		}

		public static void DelayAlert (Page page){
			page.DisplayAlert (global::Resources.MideTecResources.WarningTitle,global::Resources.MideTecResources.SignalRConnectionErrorStr,global::Resources.MideTecResources.OkString);
		}

		public static void TestAlert (Page page, String result)
		{
			page.DisplayAlert ("Chiamata da JS","callback called with param : " + result, "OK");
		}

		/// <summary>
		/// commandId 1 shows the engine lock or unlock prompt and 2 shows the maintenance prompt,
		/// picked by the switch's current toggled state; any other id shows no prompt and leaves
		/// command true, so the command is sent without asking.
		/// </summary>
		public async static void GetCreditsAlert(Page page, int customerId, SetDeviceItem item, int commandId, ListSwitch switcher){
			var proxy = SignalRClient.GetHubProxy;
			var command = true;
			switch (commandId) {
				case 1:
					if (switcher.IsToggled)
						command = await page.DisplayAlert (global::Resources.MideTecResources.WarningTitle, global::Resources.MideTecResources.EngineLockConfirmationStr, global::Resources.MideTecResources.OkString, global::Resources.MideTecResources.CancelString);
					else
				        command =  await page.DisplayAlert (global::Resources.MideTecResources.WarningTitle,global::Resources.MideTecResources.EngineUnlockConfirmationStr, global::Resources.MideTecResources.OkString, global::Resources.MideTecResources.CancelString);
				    break;
				case 2:
					// The {0} placeholder in the message is replaced by item.LicensePlate before
					// it is shown.
					if (switcher.IsToggled)
						command =  await page.DisplayAlert (global::Resources.MideTecResources.WarningTitle,global::Resources.MideTecResources.EnableMaintenanceConfirmationStr.Replace("{0}", item.LicensePlate), global::Resources.MideTecResources.OkString, global::Resources.MideTecResources.CancelString);
					else
						command = await page.DisplayAlert (global::Resources.MideTecResources.WarningTitle,global::Resources.MideTecResources.DisableMaintenanceConfirmationStr.Replace("{0}", item.LicensePlate), global::Resources.MideTecResources.OkString, global::Resources.MideTecResources.CancelString);
					break;
			}

			// The connection is checked after the prompt, so when disconnected the error alert
			// appears even if the user pressed cancel.
			if (SignalRClient.IsConnected) {
				try {
					if (command) {
						// Disabled before the send so the switch cannot be toggled again while the
						// call is in flight; nothing here re-enables it.
						switcher.IsEnabled = false;
						// The toggle state is sent as an int: 1 when on, 0 when off.
						await proxy.Invoke ("Send", customerId, item.ID, commandId, Convert.ToInt32(switcher.IsToggled));
					}
				} catch (Exception){
					// Errors are reported on the page returned by
					// NavigationController.GetDevicePage, not on the page passed in, and are shown
					// on the UI thread.
					Device.BeginInvokeOnMainThread (() => {
						ConnectionErrorAlert (NavigationController.GetDevicePage ());
					});
				}
			} else {
				Device.BeginInvokeOnMainThread (() => {
					ConnectionErrorAlert (NavigationController.GetDevicePage ());
				});
			}

		}

		public static void NoDatasAlert(Page page){
			page.DisplayAlert (global::Resources.MideTecResources.WarningTitle, global::Resources.MideTecResources.NoDataInInterval, global::Resources.MideTecResources.OkString);
		}

		/// <summary>
		/// Resolves to true for the change-interval button and false for back-to-list.
		/// </summary>
		public async static Task<Boolean> NoDataAlert(Page page){
			return await page.DisplayAlert (global::Resources.MideTecResources.WarningTitle, global::Resources.MideTecResources.NoDataInInterval, global::Resources.MideTecResources.ChangeInterval, global::Resources.MideTecResources.BackToList);
		}

	}
}
