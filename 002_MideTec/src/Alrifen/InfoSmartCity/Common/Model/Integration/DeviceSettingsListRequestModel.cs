/*
 * Request for device settings, giving customer and command ids and a Token.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class DeviceSettingsListRequestModel
	{
		public DeviceSettingsListRequestModel()
		{
		}

		public virtual int CustomerId { get; set; }
		public virtual int CommandId { get; set; }
		public virtual string Token { get; set; }
	}
}
