/*
 * Holds the display values for one row of the vehicle maintenance list and builds them from a
 * VehicleMaintenance record. CreateFromVehicle picks an image from the icon type and status, and
 * shortens the model name or puts the brand in front of it. It also replaces a null driver with an
 * empty string. Finally it turns the kilometres into a string and the alert count into the flag
 * the cell binds to.
 */
using System;
using System.Linq;
using Alrifen.InfoSmartCity.Common.Model.Integration;

namespace MideTec.Views
{
	public class VehiclesMaintenanceItem
	{
		public int ID { get; set; }

		public string IconText { get; set; }

		public string ImageSource { get; set; }

		public string LicensePlate { get; set; }

		public string Driver { get; set; }

		public string State { get; set; }

		public string Model { get; set; }

		public string Brand { get; set; }

		public string Fueltype { get; set; }

		public int NumberOfAlerts { get; set; }

		public DateTime MatriculationDate { get; set; }

		public string TotalKm { get; private set; }

		public bool AlertVisualizer { get; set; }

		/// <summary>
		/// Only "V" and "R" are tested, so any other status, null included, is neither moving nor
		/// stopped.
		/// </summary>
		public bool IsStateMoving { get { return State == "V"; } }

		public bool IsStateStopped { get { return State == "R"; } }

		public VehiclesMaintenanceItem ()
		{
		}

		public static VehiclesMaintenanceItem CreateFromVehicle (VehicleMaintenance vehicle)
		{
			string imageSource = "";
			// Types 1, 2, 4 and 8 each have their own image set chosen by status: "R" gives the
			// stopped image, "V" the active one, anything else the no-GPS one. Type 19 uses a
			// single image whatever the status. Any other type falls back to the same set as type
			// 1.
			switch (vehicle.IconType) {
				//mezzo pesante
			case 1:
				switch (vehicle.Status) {
				case "R":
					imageSource = "ic_mezzo_fermo.png";
					break;
				case "V":
					imageSource = "ic_mezzo_attivo.png";
					break;
				default:
					imageSource = "ic_mezzo_no_gps.png";
					break;
				}
				break;
				//auto
			case 2:
				switch (vehicle.Status) {
				case "R":
					imageSource = "ic_auto_ferma.png";
					break;
				case "V":
					imageSource = "ic_auto_attiva.png";
					break;
				default:
					imageSource = "ic_auto_no_gps.png";
					break;
				}
				break;
				//moto
			case 4:
				switch (vehicle.Status) {
				case "R":
					imageSource = "ic_moto_ferma.png";
					break;
				case "V":
					imageSource = "ic_moto_attiva.png";
					break;
				default:
					imageSource = "ic_moto_no_gps.png";
					break;
				}
				break;
				//autobus
			case 8:
				switch (vehicle.Status) {
				case "R":
					imageSource = "ic_bus_fermo.png";
					break;
				case "V":
					imageSource = "ic_bus_attivo.png";
					break;
				default:
					imageSource = "ic_bus_no_gps.png";
					break;
				}
				break;
				//privacy
			case 19:
				imageSource = "ic_privacy_list.png";
				break;
				//default
			default:
				switch (vehicle.Status) {
				case "R":
					imageSource = "ic_mezzo_fermo.png";
					break;
				case "V":
					imageSource = "ic_mezzo_attivo.png";
					break;
				default:
					imageSource = "ic_mezzo_no_gps.png";
					break;
				}
				break;
			}
			string model;
			// Models longer than 20 characters keep only the first two words, e.g. "Alpha Beta
			// Gamma Delta Eps" becomes "Alpha Beta". A long name with no space stays whole.
			if (vehicle.Model != null && vehicle.Model.Length > 20) {
				string[] n = vehicle.Model.Split (' ');
				model = string.Join (" ", n.Take (2));
			} else if (vehicle.Brand != null) model = vehicle.Brand + " " + vehicle.Model;
			else model = vehicle.Model;
			return new VehiclesMaintenanceItem() { 
				ID = vehicle.VehicleId, 
				IconText = vehicle.VehicleCode, 
				ImageSource = imageSource, 
				LicensePlate = vehicle.LicensePlate,
				Brand = vehicle.Brand,
				Model = model,
				Fueltype = vehicle.Fueltype,
				MatriculationDate = vehicle.MatriculationDate,
				Driver = vehicle.Driver != null ? vehicle.Driver : "",
				NumberOfAlerts = vehicle.AlertsNumber,
				State = vehicle.Status,
				TotalKm = vehicle.ActualKilometers.ToString (),
				AlertVisualizer = Convert.ToBoolean(vehicle.AlertsNumber)
			};
		}
	}
}
