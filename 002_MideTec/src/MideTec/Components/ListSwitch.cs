using Xamarin.Forms;
using MideTec.Models;

namespace MideTec.Components
{
	public class ListSwitch : Switch
	{
		/// <summary>
		/// Static fields like SetDeviceItemProperty, so every switch shares one registered property.
		/// The defaults are "ON" and "OFF".
		/// </summary>
		public static readonly BindableProperty TextOnProperty = BindableProperty.Create(
			"TextOn",
			typeof(string),
			typeof(ListSwitch),
			"ON");
		
		public string TextOn
		{
			get { return (string)GetValue(TextOnProperty); }
			set { SetValue(TextOnProperty, value); }
		}

		public static readonly BindableProperty TextOffProperty = BindableProperty.Create(
			"TextOff",
			typeof(string),
			typeof(ListSwitch),
			"OFF");
		
		public string TextOff
		{
			get { return (string)GetValue(TextOffProperty); }
			set { SetValue(TextOffProperty, value); }
		}

		/// <summary>
		/// The row's item, so the toggle handler can read its ID and status.
		/// </summary>
		public static readonly BindableProperty SetDeviceItemProperty = BindableProperty.Create(
			"SetDeviceItem",
			typeof(SetDeviceItem),
			typeof(ListSwitch),
			null);

		public SetDeviceItem SetDeviceItem
		{
			get { return (SetDeviceItem)GetValue(SetDeviceItemProperty); }
			set { SetValue(SetDeviceItemProperty, value); }
		}

		public ListSwitch()
		{
		}
	}
}
