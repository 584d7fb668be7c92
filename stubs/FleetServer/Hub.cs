// Stand-in for the fleet server's SignalR 2 hub, speaking the classic protocol of the ASP.NET
// SignalR 2 client over long polling: negotiate, connect, start, send, poll. The hub "FleetHub"
// takes Send(customerId, vehicleId, commandId, state), which stores the device setting, and calls
// deviceSettingsChanged(vehicleId, commandId, state) on every connected client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FleetServer
{
    public class Hub
    {
        private const string HubName = "FleetHub";
        private static readonly TimeSpan PollHold = TimeSpan.FromSeconds(10);

        private readonly Store _store;
        private readonly List<(long Id, JsonNode Message)> _messages = new List<(long, JsonNode)>();
        private long _lastId;
        private TaskCompletionSource<bool> _published = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Hub(Store store)
        {
            _store = store;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/signalr/negotiate", context => Reply(context, new JsonObject
            {
                ["Url"] = "/signalr",
                ["ConnectionToken"] = Guid.NewGuid().ToString("N"),
                ["ConnectionId"] = Guid.NewGuid().ToString(),
                ["KeepAliveTimeout"] = null,
                ["DisconnectTimeout"] = 30.0,
                ["ConnectionTimeout"] = 110.0,
                ["TryWebSockets"] = false,
                ["ProtocolVersion"] = context.Request.Query["clientProtocol"].ToString(),
                ["TransportConnectTimeout"] = 5.0,
                ["LongPollDelay"] = 0.0
            }));
            app.MapMethods("/signalr/connect", new[] { "GET", "POST" }, context =>
            {
                string cursor;
                lock (_messages)
                    cursor = _lastId.ToString();
                return Reply(context, new JsonObject { ["C"] = cursor, ["S"] = 1, ["M"] = new JsonArray() });
            });
            app.MapGet("/signalr/start", context => Reply(context, new JsonObject { ["Response"] = "started" }));
            app.MapMethods("/signalr/poll", new[] { "GET", "POST" }, Poll);
            app.MapMethods("/signalr/reconnect", new[] { "GET", "POST" }, Poll);
            app.MapPost("/signalr/abort", context => Task.CompletedTask);
            app.MapPost("/signalr/send", Send);
        }

        /// <summary>Pushes deviceSettingsChanged to every connected client.</summary>
        public void Broadcast(int vehicleId, int commandId, int state)
        {
            lock (_messages)
            {
                _messages.Add((++_lastId, new JsonObject { ["H"] = HubName, ["M"] = "deviceSettingsChanged", ["A"] = new JsonArray(vehicleId, commandId, state) }));
                var published = _published;
                _published = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                published.SetResult(true);
            }
        }

        private async Task Poll(HttpContext context)
        {
            long.TryParse(context.Request.Query["messageId"], out var after);
            var until = DateTime.UtcNow + PollHold;
            while (true)
            {
                Task published;
                JsonObject reply = null;
                lock (_messages)
                {
                    var pending = _messages.Where(m => m.Id > after).ToList();
                    if (pending.Count > 0 || DateTime.UtcNow >= until)
                        reply = new JsonObject { ["C"] = Math.Max(after, _lastId).ToString(), ["M"] = new JsonArray(pending.Select(m => m.Message.DeepClone()).ToArray()) };
                    published = _published.Task;
                }
                if (reply != null)
                {
                    await Reply(context, reply);
                    return;
                }
                var left = until - DateTime.UtcNow;
                await Task.WhenAny(published, Task.Delay(left > TimeSpan.Zero ? left : TimeSpan.Zero, context.RequestAborted));
                if (context.RequestAborted.IsCancellationRequested) return;
            }
        }

        /// <summary>A hub call: form field data holds {"I": id, "H": hub, "M": method, "A": [args]}.</summary>
        private async Task Send(HttpContext context)
        {
            // The client sends the form without a content type, so the body is read as it is.
            var body = await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync();
            var call = JsonNode.Parse(Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(body)["data"].ToString());
            var id = call["I"]?.ToString();
            string error = null;
            if (!string.Equals((string)call["H"], HubName, StringComparison.OrdinalIgnoreCase) || (string)call["M"] != "Send")
                error = "Unknown hub method " + call["H"] + "." + call["M"];
            else
            {
                var args = call["A"].AsArray().Select(a => (int)a).ToArray();
                error = Apply(args[0], args[1], args[2], args[3]);
            }
            var reply = new JsonObject { ["I"] = id };
            if (error != null) reply["E"] = error;
            await Reply(context, reply);
        }

        private string Apply(int customerId, int vehicleId, int commandId, int state)
        {
            lock (_store)
            {
                var vehicle = _store.Vehicles.FirstOrDefault(v => v.VehicleId == vehicleId && v.CustomerId == customerId);
                if (vehicle == null) return "Unknown vehicle " + vehicleId + " of customer " + customerId;
                if (commandId != 1 && commandId != 2 && commandId != 5) return "Unknown command " + commandId;
                vehicle.Settings[commandId.ToString()] = state;
            }
            Broadcast(vehicleId, commandId, state);
            return null;
        }

        private static Task Reply(HttpContext context, JsonNode body)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToJsonString());
        }
    }
}
