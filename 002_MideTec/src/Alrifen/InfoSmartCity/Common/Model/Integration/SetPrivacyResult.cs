/*
 * Privacy change outcome echoing the customer and vehicle ids.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class SetPrivacyResult
	{
		public bool Result { get; set; } 

		public int CustomerId { get; set; } 

		public int VehicleId { get; set; }
	}
}
