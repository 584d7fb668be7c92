/*
 * Map pins for a vehicle's current position, the start and end of its route, and its stopovers.
 * Each pin turns its own fields into a title and a snippet. The base class gives an empty title
 * and the address as the snippet, and the subclasses override both. They join their parts with
 * Lines and write dates with Format, so every pin shares the date format from the app's resources.
 */
using System;
using System.Linq;
using DorteTia.Mobile.Model;

namespace Alrifen.Mobile.Model
{
    public enum VehiclePinPointState
    {
        Immediate,
        Running,
        Stopped,
        Parked,
        Loading,
        Unloading
    }

    /// <summary>
    /// A pin of a vehicle's data; its info window shows GetTitle and GetSnippet.
    /// </summary>
    public class CustomPinPoint : PinPoint
    {
        public string Id { get; set; }

        public int VehicleId { get; set; }

        public string Address { get; set; }

        public virtual string GetTitle()
        {
            return string.Empty;
        }

        public virtual string GetSnippet()
        {
            return Address;
        }

        protected static string Lines(params string[] lines)
        {
            // Null or empty parts are dropped before joining, so a missing value leaves no blank
            // line: Lines("X", null, "Y") gives "X\nY".
            return string.Join("\n", lines.Where(l => !string.IsNullOrEmpty(l)));
        }

        protected static string Format(DateTime date)
        {
            return date.ToString(global::Resources.MideTecResources.DateTimeFormat);
        }
    }

    public class VehiclePinPoint : CustomPinPoint
    {
        public VehiclePinPointState State { get; set; }

        public string LastUpdate { get; set; }

        public string LicensePlate { get; set; }

        public string Driver { get; set; }

        public string Model { get; set; }

        public override string GetTitle()
        {
            return LicensePlate;
        }

        public override string GetSnippet()
        {
            return Lines(Driver, Model, LastUpdate, Address);
        }
    }

    public class StartRoutePinPoint : CustomPinPoint
    {
        public DateTime PositionDate { get; set; }

        public string Speed { get; set; }

        public override string GetTitle()
        {
            return Format(PositionDate);
        }

        public override string GetSnippet()
        {
            // The unit is appended even when Speed is null or empty, so such a pin still shows a
            // line " km/h" above the address.
            return Lines(Speed + " km/h", Address);
        }
    }

    /// <summary>
    /// The route's last position, drawn by the vehicle's state.
    /// </summary>
    public class EndRoutePinPoint : StartRoutePinPoint
    {
        public VehiclePinPointState State { get; set; }
    }

    public class StopoverPinPoint : CustomPinPoint
    {
        public string Duration { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public override string GetTitle()
        {
            return Duration;
        }

        public override string GetSnippet()
        {
            // Both dates use the same resource format and are joined by a dash, while the duration
            // text is shown as the title.
            return Lines(Format(StartDate) + " - " + Format(EndDate), Address);
        }
    }
}
