
/*
 * Request naming a vehicle and an int month for its refuelling log.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class GetRefuelingLogRequest
	{
		public virtual int VehicleId { get; set; }
		public virtual int RefuelingMonth { get; set; }
	}

}
