

/*
 * Cookie-based counterpart of GetRefuelingLogRequest, adding SessionId and a Cookie through
 * ICookieEntity.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class RefuelingLogRequestModel : ICookieEntity
	{
		public virtual int VehicleId { get; set; }

		public virtual int SessionId { get; set; }

		public virtual int RefuelingMonth { get; set; }

		public virtual string Cookie { get; set; }
	}
}
