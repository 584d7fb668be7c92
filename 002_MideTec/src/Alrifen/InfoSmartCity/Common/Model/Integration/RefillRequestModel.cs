/*
 * Refuelling registration request that implements ICookieEntity, carrying a Cookie and SessionId
 * rather than a Token.
 */
using System;



namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class RefillRequestModel : ICookieEntity
{
		public virtual int VehicleId { get; set; }
		public virtual int SessionId { get; set; }
		public virtual double Liters { get; set; }
		public virtual double Amount { get; set; }
		public virtual bool IsFullUp { get; set; }
		public virtual bool IsRealTime { get; set; }
		public virtual double Latitude { get; set; }
		public virtual double Longitude { get; set; }
		public virtual string Place { get; set; }
		public virtual string Description { get; set; }
		public virtual int CustomerId { get; set; }
		/// <summary>
		/// Set to the UTC time at construction, unlike GetRefillRequest, whose date defaults to
		/// DateTime.MinValue; overwrite it to record an earlier refuelling.
		/// </summary>
		public virtual DateTime RefuelingDate { get; set; } = DateTime.UtcNow;
		public virtual string Cookie { get; set; }
	}
}
