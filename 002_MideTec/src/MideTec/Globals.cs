/*
 * Holds the web API base address and the relative paths of the RemoteAngel, maintenance and
 * scheduled-event endpoints as static strings.
 */
using DorteTia.Mobile.DataAccess;
using DorteTia.Mobile.Threading;
using RemoteAngelFleet;
using Xamarin.Forms;
using DorteTia.Mobile;
using MideTec.Services.Business;

namespace MideTec
{
    public static class Globals
	{
        /// <summary>
        /// Read from the MIDETEC_BASE_ADDRESS environment variable when it is set, otherwise from
        /// the built-in default address.
        /// </summary>
        public static string BaseAddress
        {
            get;
            private set;
        } = System.Environment.GetEnvironmentVariable("MIDETEC_BASE_ADDRESS") ?? "http://webapi.fleetservice.example/";

        public static string RemoteAngelAPI
        {
            get;
            private set;
        } = "api/v1/RemoteAngel/";

        public static string MaintenancesAPI
        {
            get;
            private set;
        } = "api/Maintenance/v1/";

        public static string ScheduledEventAPI
        {
            get;
            private set;
        } = "api/ScheduledEvent/v1/";
    }
}
