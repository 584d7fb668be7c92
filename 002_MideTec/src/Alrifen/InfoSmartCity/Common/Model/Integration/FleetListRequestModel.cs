/*
 * Request for a customer's fleet list, sent with a Token string.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class FleetListRequestModel
	{
		public FleetListRequestModel()
		{
		}

		public virtual int CustomerId { get; set; }
		public virtual string Token { get; set; }
	}
}
