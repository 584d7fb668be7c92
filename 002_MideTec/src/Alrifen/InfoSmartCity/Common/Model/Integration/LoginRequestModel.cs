
/*
 * Login request with username, password, and the device's registration id and type strings.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class LoginRequestModel
	{
		public LoginRequestModel()
		{
		}

		public virtual string Username { get; set; }
		public virtual string Password { get; set; }
		public virtual string RegistrationId { get; set; }
		public virtual string DeviceType { get; set; }

	}
}
