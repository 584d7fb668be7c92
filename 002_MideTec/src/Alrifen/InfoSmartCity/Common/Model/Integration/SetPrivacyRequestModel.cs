

/*
 * Request to set a vehicle's privacy Enabled flag for a customer and command, sent with a Token.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class SetPrivacyRequestModel 
	{
		public virtual int CommandId { get; set; }
		public virtual int CustomerId { get; set; }
		public virtual int VehicleId { get; set; }
		public virtual bool Enabled { get; set; }
		public virtual string Token { get; set; }
	}
}
