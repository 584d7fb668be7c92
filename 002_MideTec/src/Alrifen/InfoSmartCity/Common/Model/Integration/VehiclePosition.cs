/*
 * One point on a vehicle route. Stopover start and end are plain DateTime values, so for a point
 * that is not a stopover they stay DateTime.MinValue unless set. Speed, PartialKm and
 * StopoverDuration are strings and need parsing for arithmetic.
 */
using System;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class VehiclePosition
	{

		public VehiclePosition()
		{

		}

		public virtual DateTime PositionDate { get; set; }

		public virtual double Latitude { get; set; }

		public virtual double Longitude { get; set; }

		public virtual string Speed { get; set; }

		public virtual bool IsStopover { get; set; }

		public virtual DateTime StopoverStartDate { get; set; }

		public virtual DateTime StopoverEndDate { get; set; }

		public virtual string IconType { get; set; }

		public virtual string LicensePlate { get; set; }

		public virtual string Driver { get; set; }

		public virtual string PartialKm { get; set; }

		public virtual string StopoverDuration { get; set; }
	}
}
