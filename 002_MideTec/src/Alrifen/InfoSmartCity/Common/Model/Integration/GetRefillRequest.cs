/*
 * Refuelling record keyed by vehicle and customer id, with litres, amount, location and flags.
 * RefuelingDate starts at DateTime.MinValue, so a caller that never sets it sends that minimum
 * date.
 */
using System;


namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class GetRefillRequest 
	{
		public virtual int VehicleId { get; set; }
		public virtual DateTime RefuelingDate { get; set; } = new DateTime();
		public virtual double Liters { get; set; }
		public virtual double Amount { get; set; }
		public virtual bool IsFullUp { get; set; }
		public virtual bool IsRealTime { get; set; }
		public virtual double Latitude { get; set; }
		public virtual double Longitude { get; set; }
		public virtual string Place { get; set; }
		public virtual string Description { get; set; }
		public virtual int CustomerId { get; set; }
	}
}
