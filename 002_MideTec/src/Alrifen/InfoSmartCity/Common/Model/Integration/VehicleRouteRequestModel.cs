/*
 * Route request that adds SessionId to the vehicle, date range and Token; unset dates default to
 * DateTime.MinValue.
 */
using System;



namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class VehicleRouteRequestModel
	{
		public VehicleRouteRequestModel()
		{

		}

		public virtual int VehicleId { get; set; }

		public virtual int SessionId { get; set; }

		public virtual DateTime StartDate { get; set; } = new DateTime();

		public virtual DateTime EndDate { get; set; } = new DateTime();

		public virtual string Token { get; set; }

	}
}
