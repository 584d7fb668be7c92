

/*
 * Device state for one vehicle, returned inside DeviceSettingsList, with an int DeviceStatus
 * beside the text Status.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class DeviceSettings
	{
		public DeviceSettings()
		{
		}

		public virtual int VehicleId { get; set; }

		public virtual string IconText { get; set; }

		public virtual string LicensePlate { get; set; }

		public virtual string IconType { get; set; }

		public virtual string Status { get; set; }

		public virtual int DeviceStatus { get; set; }

		public virtual bool Enabled { get; set; }
	}
}
