// Stand-in for the fleet server: its data, read from seed.json and kept in memory. Times in the
// seed count back from now (minutes for positions, days for refuels and expiries), so the data
// always lies around the present.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FleetServer
{
    public class User
    {
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public int CustomerId { get; set; }
        public int CustomerTypeId { get; set; }
        public List<string> ServiceCodes { get; set; }
    }

    public class Vehicle
    {
        public int VehicleId { get; set; }
        public int CustomerId { get; set; }
        public string Code { get; set; }
        public string LicensePlate { get; set; }
        public string Driver { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string IconType { get; set; }
        public string Status { get; set; }
        public float TotalKm { get; set; }
        public string Fueltype { get; set; }
        public DateTime MatriculationDate { get; set; }
        /// <summary>Command id (1 engine lock, 2 service mode, 5 parking protection, 6 privacy) to state 0/1.</summary>
        public Dictionary<string, int> Settings { get; set; }
        /// <summary>[minutes ago, latitude, longitude, speed]</summary>
        public List<JsonArray> Route { get; set; }
        /// <summary>[start minutes ago, end minutes ago, latitude, longitude, partial km]</summary>
        public List<JsonArray> Stopovers { get; set; }
        /// <summary>[id, days ago, fuel level, partial km]</summary>
        public List<JsonArray> Refuels { get; set; }

        public bool Privacy => Settings.TryGetValue("6", out var state) && state != 0;

        /// <summary>Privacy shows as icon type 19.</summary>
        public string ShownIconType => Privacy ? "19" : IconType;
    }

    public class MaintenanceType
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public float DefaultNoticeDays { get; set; }
        public float DefaultNoticeKilometers { get; set; }
    }

    public class AlertOffset
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public float Value { get; set; }
    }

    public class Maintenance
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int VehicleId { get; set; }
        public Guid MaintenanceTypeId { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public float? ExpiryKilometers { get; set; }
        public int? ExpiryDays { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int Status { get; set; }
        public bool Sms { get; set; }
        public bool Email { get; set; }
        public List<float> KM { get; set; } = new List<float>();
        public List<float> DD { get; set; } = new List<float>();
    }

    public class Deadline
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int CustomerId { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public int? ExpiryDays { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int Status { get; set; }
        public bool Sms { get; set; }
        public bool Email { get; set; }
    }

    public class Store
    {
        public List<User> Users { get; set; }
        public List<Vehicle> Vehicles { get; set; }
        public List<MaintenanceType> MaintenanceTypes { get; set; }
        public List<AlertOffset> AlertOffsets { get; set; }
        public List<Maintenance> Maintenances { get; set; }
        public List<Deadline> Deadlines { get; set; }

        /// <summary>Tokens handed out at login, to their user.</summary>
        public Dictionary<string, User> Tokens { get; } = new Dictionary<string, User>();

        public static Store Load(string path)
        {
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
            var today = DateTime.Today;
            foreach (var m in store.Maintenances.Where(m => m.ExpiryDays.HasValue))
                m.ExpiryDate = today.AddDays(m.ExpiryDays.Value);
            foreach (var d in store.Deadlines.Where(d => d.ExpiryDays.HasValue))
                d.ExpiryDate = today.AddDays(d.ExpiryDays.Value);
            return store;
        }

        public static DateTime MinutesAgo(DateTime now, JsonNode minutes) => now.AddMinutes(-(double)minutes);

        /// <summary>
        /// The time of the newest position reports, which the seed's minutes count back from. A
        /// device's report reaches the server before the app asks for it, so it is never later
        /// than the end date of a request sent right after it.
        /// </summary>
        public static DateTime LastReport() => DateTime.Now.AddSeconds(-30);
    }
}
