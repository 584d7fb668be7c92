

/*
 * Fleet entry for one vehicle. Position is given as double latitude and longitude, but TotalKm,
 * Speed and PositionDate are strings, so any arithmetic or date comparison needs parsing first.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class Vehicle
	{

		public Vehicle()
		{
		}

		public virtual int VehicleId { get; set; }

		public virtual string IconText { get; set; }

		public virtual string LicensePlate { get; set; }

		public virtual string Model { get; set; }

		public virtual string IconType { get; set; }

		public virtual string Driver { get; set; }

		public virtual string TotalKm { get; set; }

		public virtual string PositionDate { get; set; }

		public virtual double Latitude { get; set; }

		public virtual double Longitude { get; set; }

		public virtual string Status { get; set; }

		public virtual string Speed { get; set; }
	}
}
