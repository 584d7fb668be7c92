/*
 * Route request for a vehicle between two dates; unset dates stay DateTime.MinValue and VehicleId
 * stays zero.
 */
using System;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class GetVehicleRouteRequest
	{
		public int VehicleId { get; set; } = 0;

		public DateTime StartDate { get; set; } = new DateTime();

		public DateTime EndDate { get; set; } = new DateTime();

		public string Token { get; set; }
	}
}
