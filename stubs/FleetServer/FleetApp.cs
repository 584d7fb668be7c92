// Stand-in for the fleet server: the web API the app calls (every call a JSON POST), each reply
// computed from the request and the data of the token's customer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace FleetServer
{
    public static class FleetApp
    {
        private const string RemoteAngel = "/api/v1/RemoteAngel/";
        private const string Maintenance = "/api/Maintenance/v1/";
        private const string ScheduledEvent = "/api/ScheduledEvent/v1/";
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null };

        /// <summary>The server on the given URLs (loopback only), with the seed beside it unless another is named.</summary>
        public static WebApplication Build(string urls, string seedPath = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(urls);
            var app = builder.Build();
            var store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var hub = new Hub(store);
            hub.Map(app);

            Post(app, RemoteAngel + "Login", store, null, (b, _) =>
            {
                var user = store.Users.FirstOrDefault(u => u.Username == b.Str("Username"));
                if (user == null || !string.Equals(user.PasswordHash, b.Str("Password"), StringComparison.OrdinalIgnoreCase))
                    return new { IsAuthenticated = false };
                var token = System.Guid.NewGuid().ToString("N");
                store.Tokens[token] = user;
                return new
                {
                    IsAuthenticated = true,
                    user.Username,
                    user.CustomerId,
                    user.CustomerTypeId,
                    SessionId = 0,
                    Token = token,
                    FeaturesEnabled = user.ServiceCodes.Select(c => new { ServiceCode = c, CommandId = 0 })
                };
            });

            Post(app, RemoteAngel + "Fleet", store, "Token", (b, user) =>
            {
                var now = Store.LastReport();
                return new
                {
                    Fleet = store.Vehicles.Where(v => v.CustomerId == user.CustomerId).Select(v =>
                    {
                        var last = v.Route.OrderBy(p => (double)p[0]).First();
                        return new
                        {
                            v.VehicleId,
                            IconText = v.Code,
                            v.LicensePlate,
                            v.Driver,
                            v.Model,
                            IconType = v.ShownIconType,
                            v.Status,
                            TotalKm = v.TotalKm.ToString("0"),
                            PositionDate = Store.MinutesAgo(now, last[0]).ToString("dd/MM/yyyy HH:mm"),
                            Latitude = (double)last[1],
                            Longitude = (double)last[2],
                            Speed = (string)last[3]
                        };
                    })
                };
            });

            Post(app, RemoteAngel + "VehicleRoute", store, "Token", (b, user) =>
            {
                var vehicle = OwnVehicle(store, user, b.Int("VehicleId"));
                var now = Store.LastReport();
                var start = b.Date("StartDate");
                var end = b.Date("EndDate");
                if (start == DateTime.MinValue && end == DateTime.MinValue)
                {
                    start = now.AddHours(-24);
                    end = now;
                }
                var positions = vehicle.Route.Select(p => new Position(vehicle, Store.MinutesAgo(now, p[0]), (double)p[1], (double)p[2]) { Speed = (string)p[3] })
                    .Where(p => p.PositionDate >= start && p.PositionDate <= end);
                var stopovers = vehicle.Stopovers.Select(s => new Position(vehicle, Store.MinutesAgo(now, s[1]), (double)s[2], (double)s[3])
                    {
                        IsStopover = true,
                        StopoverStartDate = Store.MinutesAgo(now, s[0]),
                        StopoverEndDate = Store.MinutesAgo(now, s[1]),
                        PartialKm = (string)s[4]
                    })
                    .Where(s => s.StopoverStartDate <= end && s.StopoverEndDate >= start);
                return new { VehiclePositionsList = positions.Concat(stopovers).OrderByDescending(p => p.PositionDate).ToList() };
            });

            Post(app, RemoteAngel + "RefuelingLog", store, "Cookie", (b, user) =>
            {
                var vehicle = OwnVehicle(store, user, b.Int("VehicleId"));
                return new
                {
                    RefuelingList = vehicle.Refuels.Select(r => new
                    {
                        RefuelingId = (int)r[0],
                        Date = DateTime.Now.AddDays(-(double)r[1]),
                        FuelLevel = (string)r[2],
                        PartialKm = (string)r[3]
                    })
                };
            });

            Post(app, RemoteAngel + "DeviceSettingsList", store, "Token", (b, user) =>
            {
                var command = b.Int("CommandId").ToString();
                return new
                {
                    DeviceSettingsResultList = store.Vehicles.Where(v => v.CustomerId == user.CustomerId).Select(v => new
                    {
                        v.VehicleId,
                        IconText = v.Code,
                        v.LicensePlate,
                        IconType = v.ShownIconType,
                        v.Status,
                        DeviceStatus = v.Settings.TryGetValue(command, out var state) ? state : 0,
                        Enabled = true
                    }),
                    MideTecCredits = ""
                };
            });

            Post(app, RemoteAngel + "SetPrivacyStatus", store, "Token", (b, user) =>
            {
                var vehicle = OwnVehicle(store, user, b.Int("VehicleId"));
                vehicle.Settings["6"] = b.Bool("Enabled") ? 1 : 0;
                hub.Broadcast(vehicle.VehicleId, 6, vehicle.Settings["6"]);
                return new { Result = true, user.CustomerId, vehicle.VehicleId };
            });

            Post(app, Maintenance + "GetConfiguration", store, "Token", (b, user) => new
            {
                AlertoffsetList = store.AlertOffsets,
                MaintenanceList = store.MaintenanceTypes
            });

            Post(app, Maintenance + "GetVehicleMaintenancesList", store, "Token", (b, user) =>
                store.Vehicles.Where(v => v.CustomerId == user.CustomerId).Select(v => new
                {
                    v.VehicleId,
                    v.CustomerId,
                    ActualKilometers = v.TotalKm,
                    v.Driver,
                    IconType = int.Parse(v.ShownIconType),
                    v.LicensePlate,
                    v.Model,
                    v.Brand,
                    v.Fueltype,
                    v.MatriculationDate,
                    VehicleCode = v.Code,
                    v.Status,
                    AlertsNumber = 0,
                    Maintenances = store.Maintenances.Where(m => m.VehicleId == v.VehicleId).Select(m => new
                    {
                        m.Id,
                        m.MaintenanceTypeId,
                        MaintenanceStatus = m.Status,
                        IsAlertSmsEnabled = m.Sms,
                        IsAlertEmailEnabled = m.Email,
                        m.Description,
                        m.Notes,
                        m.ExpiryKilometers,
                        m.ExpiryDate,
                        AlertOffsets = new { m.KM, m.DD }
                    })
                }));

            Post(app, Maintenance + "CreateVehicleMaintenance", store, "Token", (b, user) =>
            {
                var vehicle = OwnVehicle(store, user, b.Int("VehicleId"));
                var maintenance = new Maintenance { VehicleId = vehicle.VehicleId, Status = b.Int("MaintenanceStatus") };
                Apply(maintenance, b);
                store.Maintenances.Add(maintenance);
                return maintenance.Id;
            });

            Post(app, Maintenance + "UpdateVehicleMaintenance", store, "Token", (b, user) =>
            {
                var maintenance = OwnMaintenance(store, user, b.Guid("Id"));
                Apply(maintenance, b);
                maintenance.Status = b.Int("MaintenanceStatus");
                return maintenance.Id;
            });

            Post(app, Maintenance + "DeleteVehicleMaintenance", store, "Token", (b, user) =>
            {
                var maintenance = OwnMaintenance(store, user, b.Guid("Id"));
                store.Maintenances.Remove(maintenance);
                return maintenance.Id;
            });

            Post(app, Maintenance + "CompleteVehicleMaintenance", store, "Token", (b, user) =>
            {
                var maintenance = OwnMaintenance(store, user, b.Guid("Id"));
                if (b.Bool("IsMaintenanceRescheduled"))
                {
                    maintenance.ExpiryKilometers = b.NullableFloat("ExpiryKilometers");
                    maintenance.ExpiryDate = b.NullableDate("ExpiryDate");
                }
                else
                {
                    maintenance.Status = 2;
                }
                return maintenance.Id;
            });

            Post(app, ScheduledEvent + "GetList", store, "Token", (b, user) =>
                store.Deadlines.Where(d => d.CustomerId == user.CustomerId).Select(d => new
                {
                    d.Id,
                    CustomerId = d.CustomerId.ToString(),
                    d.Description,
                    d.Notes,
                    d.ExpiryDate,
                    d.Status,
                    IsAlertSmsEnabled = d.Sms,
                    IsAlertEmailEnabled = d.Email
                }));

            Post(app, ScheduledEvent + "Create", store, "Token", (b, user) =>
            {
                var deadline = new Deadline { CustomerId = user.CustomerId };
                Apply(deadline, b);
                store.Deadlines.Add(deadline);
                return deadline.Id;
            });

            Post(app, ScheduledEvent + "Update", store, "Token", (b, user) =>
            {
                var deadline = OwnDeadline(store, user, b.Guid("Id"));
                Apply(deadline, b);
                return deadline.Id;
            });

            Post(app, ScheduledEvent + "Delete", store, "Token", (b, user) =>
            {
                store.Deadlines.Remove(OwnDeadline(store, user, b.Guid("Id")));
                return true;
            });

            return app;
        }

        private class Position
        {
            public Position(Vehicle vehicle, DateTime date, double latitude, double longitude)
            {
                PositionDate = date;
                Latitude = latitude;
                Longitude = longitude;
                IconType = vehicle.ShownIconType;
                Driver = vehicle.Driver;
                LicensePlate = vehicle.LicensePlate;
            }

            public DateTime PositionDate { get; }
            public double Latitude { get; }
            public double Longitude { get; }
            public string Speed { get; set; } = "0";
            public bool IsStopover { get; set; }
            public string IconType { get; }
            public string Driver { get; }
            public string LicensePlate { get; }
            public string PartialKm { get; set; } = "";
            public DateTime StopoverStartDate { get; set; }
            public DateTime StopoverEndDate { get; set; }
            public string StopoverDuration => IsStopover ? (StopoverEndDate - StopoverStartDate).ToString(@"hh\:mm") : "";
        }

        private class Refused : Exception
        {
            public Refused(int status) { Status = status; }
            public int Status { get; }
        }

        /// <summary>
        /// A POST whose JSON body names its token in tokenField (none for login). An unknown token
        /// gets 401, another customer's item 403.
        /// </summary>
        private static void Post(WebApplication app, string path, Store store, string tokenField, Func<JsonElement, User, object> handle)
        {
            app.MapPost(path, async context =>
            {
                var body = (await JsonDocument.ParseAsync(context.Request.Body)).RootElement;
                string reply;
                lock (store)
                {
                    User user = null;
                    if (tokenField != null && !store.Tokens.TryGetValue(body.Str(tokenField) ?? "", out user))
                    {
                        context.Response.StatusCode = 401;
                        return;
                    }
                    try
                    {
                        // Serialized under the lock: the replies are lazy queries over the store's lists.
                        reply = JsonSerializer.Serialize(handle(body, user), Json);
                    }
                    catch (Refused refused)
                    {
                        context.Response.StatusCode = refused.Status;
                        return;
                    }
                }
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(reply);
            });
        }

        private static Vehicle OwnVehicle(Store store, User user, int vehicleId)
        {
            return store.Vehicles.FirstOrDefault(v => v.VehicleId == vehicleId && v.CustomerId == user.CustomerId) ?? throw new Refused(403);
        }

        private static Maintenance OwnMaintenance(Store store, User user, Guid id)
        {
            var maintenance = store.Maintenances.FirstOrDefault(m => m.Id == id) ?? throw new Refused(404);
            OwnVehicle(store, user, maintenance.VehicleId);
            return maintenance;
        }

        private static Deadline OwnDeadline(Store store, User user, Guid id)
        {
            return store.Deadlines.FirstOrDefault(d => d.Id == id && d.CustomerId == user.CustomerId) ?? throw new Refused(404);
        }

        private static void Apply(Maintenance maintenance, JsonElement b)
        {
            maintenance.MaintenanceTypeId = b.Guid("MaintenanceTypeId");
            maintenance.Description = b.Str("Description") ?? "";
            maintenance.Notes = b.Str("Notes") ?? "";
            maintenance.ExpiryKilometers = b.NullableFloat("ExpiryKilometers");
            maintenance.ExpiryDate = b.NullableDate("ExpiryDate");
            maintenance.Sms = b.Bool("IsAlertSmsEnabled");
            maintenance.Email = b.Bool("IsAlertEmailEnabled");
            var offsets = b.TryGetProperty("AlertOffset", out var o) && o.ValueKind == JsonValueKind.Object ? o : default;
            maintenance.KM = Floats(offsets, "KM");
            maintenance.DD = Floats(offsets, "DD");
        }

        private static void Apply(Deadline deadline, JsonElement b)
        {
            deadline.Description = b.Str("Description") ?? "";
            deadline.Notes = b.Str("Notes") ?? "";
            deadline.ExpiryDate = b.NullableDate("ExpiryDate");
            deadline.Sms = b.Bool("IsAlertSmsEnabled");
            deadline.Email = b.Bool("IsAlertEmailEnabled");
            deadline.Status = b.Int("Status");
        }

        private static List<float> Floats(JsonElement offsets, string name)
        {
            return offsets.ValueKind == JsonValueKind.Object && offsets.TryGetProperty(name, out var list) && list.ValueKind == JsonValueKind.Array
                ? list.EnumerateArray().Select(v => v.GetSingle()).ToList()
                : new List<float>();
        }

        private static bool Has(this JsonElement b, string name, out JsonElement value)
        {
            return b.TryGetProperty(name, out value) && value.ValueKind != JsonValueKind.Null;
        }

        internal static string Str(this JsonElement b, string name) => b.Has(name, out var v) ? v.GetString() : null;
        private static int Int(this JsonElement b, string name) => b.Has(name, out var v) ? v.GetInt32() : 0;
        private static bool Bool(this JsonElement b, string name) => b.Has(name, out var v) && v.GetBoolean();
        private static Guid Guid(this JsonElement b, string name) => b.Has(name, out var v) ? v.GetGuid() : System.Guid.Empty;
        private static float? NullableFloat(this JsonElement b, string name) => b.Has(name, out var v) ? v.GetSingle() : (float?)null;
        private static DateTime? NullableDate(this JsonElement b, string name) => b.Has(name, out var v) ? v.GetDateTime() : (DateTime?)null;
        private static DateTime Date(this JsonElement b, string name) => b.NullableDate(name) ?? DateTime.MinValue;
    }
}
