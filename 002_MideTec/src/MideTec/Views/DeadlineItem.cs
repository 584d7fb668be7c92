/*
 * Builds a display row from a Deadline by copying its identity, status, notification flags, texts
 * and expiry date. It then derives the remaining days and an urgency colour from the gap between
 * the expiry date and the local current time.
 */
using System;
using Xamarin.Forms;
using MideTec.Resources.Colors;
using MideTec.Resources.SvgIcons;
using System.Collections.Generic;
using Alrifen.InfoSmartCity.Common.Model.Integration;

namespace MideTec.Views
{
    public class DeadlineItem
    {
        public Guid Id { get; set; }
        public int StatoManutenzione { get; set; }
        public bool NotificaSmsAbilitata { get; set; }
        public bool NotificaEmailAbilitata { get; set; }
        public string Descrizione { get; set; }
        public string Note { get; set; }
        public DateTime? DataScadenza { get; set; }
        public int GiorniRestanti { get; set; }
        public Color Colore { get; set; }
        public string Icona { get; set; }
        public int OrderId { get; set; }
        public AlertOffsets PreAllarmi { get; set; }

        public DeadlineItem() { }

        public static DeadlineItem CreateFromDeadline(Deadline deadline, string model, float? actualKms, List<GetMaintenanceType> typesList)
        {
            // Fractional days to expiry, negative once the date has passed; a missing expiry date
            // gives 0.
            double daysLeft = deadline.ExpiryDate.HasValue ? (deadline.ExpiryDate.Value - DateTime.Now).TotalDays : 0;
            Color color = Color.FromHex(Colors.PrimaryColor);
            string icon = SvgIcons.GenericMaintenanceIcon;
            // Exactly 0 keeps the primary colour, so undated items are never flagged.
            if (daysLeft != 0)
            {
                if (daysLeft <= 0)
                {
                    // Overdue, e.g. expired 1.5 days ago gives -1.5 and red.
                    color = Color.Red;
                }
                else if (daysLeft > 0 && daysLeft <= 7)
                {
                    // Due within a week, e.g. 3.2 days; beyond 7 days the primary colour stays.
                    color = Color.FromHex(Colors.WarningColor);
                }
            }
            // Convert.ToInt32 rounds to nearest, ties to even, so 6.6 shows 7 and -0.4 shows 0
            // while still red.
            return new DeadlineItem()
            {
                Id = deadline.Id,
                StatoManutenzione = deadline.Status,
                NotificaSmsAbilitata = deadline.IsAlertSmsEnabled,
                NotificaEmailAbilitata = deadline.IsAlertEmailEnabled,
                Descrizione = deadline.Description,
                Note = deadline.Notes,
                DataScadenza = deadline.ExpiryDate,
                GiorniRestanti = Convert.ToInt32(daysLeft),
                Colore = color,
                Icona = icon
            };
        }

    }
}
