/*
 * Specializes the interval picker dialog with the caller's date format and a fixed "HH:mm" time
 * pattern, and gives the dialog and both pickers a white look.
 */
using Alrifen.Dialogs;
using System;
using Xamarin.Forms;

namespace MideTec.Views
{
	public class CustomIntervalDialog : IntervalDialog
	{
		public CustomIntervalDialog(DateTime startDate, DateTime endDate,string dateFormat) : base(dateFormat, "HH:mm", startDate, endDate)
		{
		}

		protected override void OnInitialize()
		{
			var backColor = StartPicker.BackgroundColor = EndPicker.BackgroundColor = Color.White;
			BackgroundColor = backColor;

			StartPicker.TextBackroundColor = SetColor (Device.RuntimePlatform);
			EndPicker.TextBackroundColor = SetColor (Device.RuntimePlatform);

		}

		/// <summary>
		/// Returns white for iOS, Android and any other platform alike.
		/// </summary>
		private Color SetColor(String device){
			Color color = Color.White;
			switch (device) {
			case Device.iOS:
				color = Color.White;
				break;
			case Device.Android:
				color = Color.White;
				break;
			}
			return color;
		}
	}
}
