/*
 * Plain data types for one vehicle report: a last position, speed samples, stops and refuels,
 * gathered in VehicleReportData and shaped for JSON through Newtonsoft attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MideTec.Models
{
    public class VehiclePostion
    {
        /// <summary>
        /// JsonIgnore keeps the coordinates out of JSON in both directions, so they must be set in
        /// code; only DateTime and Address travel as JSON.
        /// </summary>
        [JsonIgnore]
        public double Latitude { get; set; }

        [JsonIgnore]
        public double Longitude { get; set; }

        public string DateTime { get; set; }
        public string Address { get; set; }

        public VehiclePostion()
        {
        }
    }

    public class SpeedItem
    {
        public string DateTime { get; set; }
        public string Speed { get; set; }

        public SpeedItem()
        {
        }
    }

    public class StopItem
    {
        public string Driver { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Duration { get; set; }
        public string Km { get; set; }
        public StopItem()
        {
        }
    }

    public class RefuelItem
    {
        public int Id { get; set; }
        public string DateTime { get; set; }
        public string FuelLevel { get; set; }
        public string Km { get; set; }

        public RefuelItem()
        {
        }
    }

    public class VehicleReportData
    {
        public bool RefuelingEnabled { get; set; }
        /// <summary>
        /// This DateTime pair is excluded from JSON; the string StartDate and EndDate below are the
        /// serialized form, and nothing here keeps the two pairs in sync.
        /// </summary>
        [JsonIgnore]
        public DateTime InternalStartDate { get; set; }

        [JsonIgnore]
        public DateTime InternalEndDate { get; set; }

        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string WorkHours { get; set; }
        public string StopHours { get; set; }
        public string TotalHours { get; set; }

        public VehiclePostion LastPosition { get; set; }

        /// <summary>
        /// The constructor leaves these lists null, so callers must assign them or check for null
        /// before iterating.
        /// </summary>
        public List<StopItem> StopItems { get; set; }
        public List<SpeedItem> SpeedItems { get; set; }
        public List<RefuelItem> RefuelItems { get; set; }

        public VehicleReportData()
        {
        }
    }
}
