/*
 * Builds a display-ready record of one vehicle maintenance entry. It combines the maintenance data
 * with vehicle details, remaining kilometres and days, a status colour and an icon.
 * CreateFromMaintenance works out how much distance and time remain, then picks the colour from
 * those values and the entry's alert offsets. It looks up the icon by maintenance type id and
 * copies everything into a new VehicleMaintenanceItem, whose property names are what the list
 * cells bind to.
 */
using System;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Xamarin.Forms;
using System.Linq;
using MideTec.Resources.Colors;

namespace MideTec.Views
{
    public class VehicleMaintenanceItem
    {
		public string Targa { get; set; }
		public string TestoIconaVeicolo { get; set; }

        public Guid Id { get; set; }
        public int StatoManutenzione { get; set; }
        public bool NotificaSmsAbilitata { get; set; }
        public bool NotificaEmailAbilitata { get; set; }
        public string Descrizione { get; set; }
        public string Note { get; set; }
        public Nullable<float> KilometriScadenza { get; set; }
        public Nullable<DateTime> DataScadenza { get; set; }
        public Guid IdTipoManutenzione { get; set; }

        public string Brand { get; set; }

        public string Modello { get; set; }

        public DateTime DataImmatricolazione { get; set; }

        public string TipoAlimentazione { get; set; }

        /// <summary>
        /// Current kilometres kept as text; a null reading becomes an empty string through Nullable
        /// ToString.
        /// </summary>
        public string KilometriAttuali { get; set; }

        /// <summary>
        /// Expiry kilometres minus current kilometres, so negative once the limit is passed, and
        /// null when either value is missing.
        /// </summary>
        public Nullable<float> KilometriRestanti { get; set; }

        /// <summary>
        /// Remaining days rounded to the nearest whole number and stored as text, or null when
        /// there is no expiry date; 5.7 days becomes "6".
        /// </summary>
        public string GiorniRestanti { get; set; }

        /// <summary>
        /// Status colour: red once overdue, the warning colour inside an alert window, otherwise
        /// the primary colour.
        /// </summary>
        public Color Colore { get; set; }

        public string Icona { get; set; }

        public int OrderId { get; set; }

        public AlertOffsets PreAllarmi { get; set; }

		public VehicleMaintenanceItem() { }

		public static VehicleMaintenanceItem CreateFromMaintenance(
			string licensePlate,
			string vehicleIconText,
			Alrifen.InfoSmartCity.Common.Model.Integration.Maintenance maintenance,
			string brand,
			string model,
			DateTime immatriculationDate,
			string fuelType,
			float? actualKms,
			MaintenanceTypesList typesList
		)
        {
            // Lifted subtraction: the result is null if either operand is null, e.g. 15000 - 12400
            // gives 2600.
            float? kmRestanti = maintenance.ExpiryKilometers - actualKms;
            // Fractional days between now and the expiry date, measured against local time; the
            // cast is reached only when a date exists, e.g. 5.3 days.
            float? dayRestanti = maintenance.ExpiryDate == null ? null : (float?)((TimeSpan)(maintenance.ExpiryDate - DateTime.Now)).TotalDays;

            Color color = Color.FromHex(MideTec.Resources.Colors.Colors.PrimaryColor);

            // FirstOrDefault returns null when no type matches, and the item then has no icon.
            var type = typesList.MaintenanceList.Where(x => x.Id == maintenance.MaintenanceTypeId).FirstOrDefault();

            // With both limits known, the item is overdue as soon as kilometres go negative or
            // days reach zero or less.
            if (dayRestanti.HasValue && kmRestanti.HasValue && (kmRestanti < 0 || dayRestanti <= 0))
            {
				color = Color.Red;
			}
			else if (dayRestanti.HasValue && kmRestanti.HasValue)
			{
				// Any offset at least as large as the remaining days sets the warning colour, e.g.
				// 5.3 days left against an offset of 7; either loop alone is enough.
				foreach (var day in maintenance.AlertOffsets.DD)
				{
					if (dayRestanti > 0 && dayRestanti <= day)
					{
						color = Color.FromHex(MideTec.Resources.Colors.Colors.WarningColor);
						break;
					}
				}
				// Same test for distance: 800 km left against a 1000 km offset gives the warning
				// colour, while negative values never match here.
				foreach (var kms in maintenance.AlertOffsets.KM)
				{
					if (kmRestanti <= kms && kmRestanti >= 0)
					{
						color = Color.FromHex(MideTec.Resources.Colors.Colors.WarningColor);
						break;
					}
				}

			}
            else if (kmRestanti.HasValue)
            {
				if (kmRestanti < 0)
				{
					color = Color.Red;
				}
				else
				{
					foreach (var kms in maintenance.AlertOffsets.KM)
					{
						if (kmRestanti <= kms && kmRestanti >= 0)
						{
							color = Color.FromHex(MideTec.Resources.Colors.Colors.WarningColor);
							break;
						}
					}
				}
			}
            else if (dayRestanti.HasValue)
			{
				// With only a date, red starts below zero days, and exactly zero matches no
				// warning offset either, since that check needs more than zero.
				if (dayRestanti < 0)
				{
					color = Color.Red;
				}
				else
				{
					foreach (var day in maintenance.AlertOffsets.DD)
					{
						if (dayRestanti > 0 && dayRestanti <= day)
						{
							color = Color.FromHex(MideTec.Resources.Colors.Colors.WarningColor);
							break;
						}
					}
				}
			}

            return new VehicleMaintenanceItem()
            {
				Targa = licensePlate,
				TestoIconaVeicolo = vehicleIconText,
                Id = maintenance.Id,
                StatoManutenzione = maintenance.MaintenanceStatus,
                NotificaSmsAbilitata = maintenance.IsAlertSmsEnabled,
                NotificaEmailAbilitata = maintenance.IsAlertEmailEnabled,
                Descrizione = maintenance.Description,
                Note = maintenance.Notes,
                KilometriScadenza = maintenance.ExpiryKilometers,
                DataScadenza = maintenance.ExpiryDate,
                IdTipoManutenzione = maintenance.MaintenanceTypeId,
                Brand = brand,
                Modello = model,
                DataImmatricolazione = immatriculationDate,
                TipoAlimentazione = fuelType,
                KilometriAttuali = actualKms.ToString(),
                KilometriRestanti = kmRestanti,
                GiorniRestanti = dayRestanti.HasValue ? Convert.ToInt32(dayRestanti).ToString() : null,
                Colore = color,
                Icona = type?.Icon,
                OrderId = maintenance.OrderID,
                PreAllarmi = maintenance.AlertOffsets
            };
        }
    }
}
