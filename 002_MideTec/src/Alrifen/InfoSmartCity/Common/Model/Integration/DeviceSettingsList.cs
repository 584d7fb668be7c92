/*
 * Response wrapping DeviceSettings rows plus a credits string; the list is null unless assigned.
 */
using System.Collections.Generic;



namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class DeviceSettingsList
	{
		public DeviceSettingsList()
		{
		}

		public virtual List<DeviceSettings> DeviceSettingsResultList { get; set; }

		public virtual string MideTecCredits { get; set; }
	}
}
