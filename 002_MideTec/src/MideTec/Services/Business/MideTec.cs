/*
 * Turns app actions into POST calls to a remote service and keeps the signed-in user's profile for
 * reuse. LoginAsync has to succeed first, because it stores the profile that the request methods
 * read their Token (and often CustomerId) from. Calling those methods before then throws a
 * NullReferenceException while the request model is being built. Every call goes through one
 * shared HttpRestClient with BaseAddress, and each path is one of three prefixes plus an operation
 * name. Fleet, maintenance, deadline and configuration results are also written to the app-wide
 * cache under fixed keys, and GetCachedFleetList reads that cache before fetching.
 */
using DorteTia.Mobile.Networking;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MideTec.Services.Business
{
	public static class MideTec
	{
		/// <summary>
		/// These are copied from Globals once, when the class is first initialized. They are public
		/// and not readonly, so reassigning one redirects every later request that uses it. Each
		/// request combines one prefix with an operation name, for example RemoteAngelAPI +
		/// "Fleet".
		/// </summary>
		public static string BaseAddress = Globals.BaseAddress;
		public static string RemoteAngelAPI = Globals.RemoteAngelAPI;
		public static string MaintenancesAPI = Globals.MaintenancesAPI;
		public static string ScheduledEventAPI = Globals.ScheduledEventAPI;

		/// <summary>
		/// Only LoginAsync assigns this, and only for a non-null, authenticated response. A failed
		/// login therefore leaves whatever profile was stored before in place.
		/// </summary>
		public static UserProfile UserProfile { get; private set; } = null;

		/// <summary>
		/// All requests share this one client instance instead of creating a client per call.
		/// </summary>
		private static HttpRestClient _request = new HttpRestClient();

		/// <summary>
		/// Having an explicit static constructor, even an empty one, makes the static field
		/// initializers run on first access to the class rather than at an earlier point the
		/// runtime may choose.
		/// </summary>
		static MideTec()
		{
		}

		#region Login

		/// <summary>
		/// Service api "/login"
		/// </summary>
		/// <param name="loginRequestModel"></param>
		/// <returns></returns>
		public static async Task<UserProfile> LoginAsync(LoginRequestModel loginRequestModel)
        {
			// The response is returned whether or not it is authenticated. Callers must check
			// IsAuthenticated on the returned object, not just test it for null.
			UserProfile tempUserProfile = await _request.PostHttpAsync<LoginRequestModel, UserProfile>(BaseAddress, RemoteAngelAPI + "Login", loginRequestModel);
			// A null or unauthenticated response is returned to the caller but is not stored, so
			// the session state does not change.
			if (tempUserProfile != null)
				if (tempUserProfile.IsAuthenticated)
				{
					UserProfile = tempUserProfile;
					// The stored profile keeps the username and password exactly as they were
					// entered in the request, not values from the response.
					UserProfile.Username = loginRequestModel.Username;
					UserProfile.Password = loginRequestModel.Password;
					UserProfile.Token = tempUserProfile.Token;
					UserProfile.CustomerTypeId = tempUserProfile.CustomerTypeId;
				}
			return tempUserProfile;
        }

        /// <summary>
        /// Is authenticated
        /// </summary>
        public static bool IsAuthenticated
        {
            get
            {
				// This is true only after a successful login has stored a profile that still
				// reports itself as authenticated.
				return (UserProfile != null && UserProfile.IsAuthenticated);
            }
        }

		/// <summary>
		/// Retrieve the user profile on login
		/// </summary>
		/// <returns></returns>
		public static UserProfile getUserProfile()
		{
			return UserProfile;
		}

		/// <summary>
		/// Retrieve the UserRoles
		/// </summary>
		/// <returns></returns>
		public static List<ServiceDictionary> GetUserRoles()
		{
			// Returns an empty list when nobody is logged in. Otherwise it returns an "AUTH" entry
			// with CommandId 0 when authenticated, followed by the enabled features. For example,
			// features [MAPS, LIVE_TRACKING, ALERTS] give [AUTH, MAPS, ALERTS].
			List<ServiceDictionary> userRoles = new List<ServiceDictionary>();
			if (UserProfile != null)
			{
				if (UserProfile.IsAuthenticated)
				{
					ServiceDictionary sd = new ServiceDictionary()
					{
						ServiceCode = "AUTH",
						CommandId = 0
					};
					userRoles.Add(sd);
				}
				// This feature pass runs whether or not the AUTH entry was added. It keeps the
				// features in their original order.
				if (UserProfile.FeaturesEnabled != null)
				{
	                foreach (ServiceDictionary feature in UserProfile.FeaturesEnabled)
	                {
						// Contains is an ordinal, case-sensitive substring test, so any code that
						// includes "TRACKING" anywhere is dropped, while "tracking" in lower case
						// is kept.
						if (!feature.ServiceCode.Contains("TRACKING"))
	                	userRoles.Add(feature);
	                }
	 			}
			}
			return userRoles;
		}
		#endregion

		#region GetFleetListAsync
		// return the CachedFleetList
		public static FleetList GetCachedFleetList()
		{
			// The as cast gives null both when the key is absent and when it holds some other
			// type. Either case falls through to a network fetch.
			FleetList fleetList = DorteTia.Mobile.App.ApplicationManager.Get("CACHED_FLEETLIST") as FleetList;
			if (fleetList == null)
			{
				// On a cache miss this blocks the calling thread until the fetch finishes. The fetch
				// runs on the pool, so its continuations do not wait for the blocked UI thread.
				// GetFleetListAsync stores the list in the cache only when it is non-null, so a
				// null result is returned here and the next call fetches again.
				fleetList = Task.Run(() => GetFleetListAsync()).Result;
			}

			return fleetList;
		}

		/// <summary>
		/// Remote Angel api "FleetList"
		/// </summary>
		/// <returns></returns>
		public static async Task<FleetList> GetFleetListAsync()
        {
            // Reading UserProfile here means that calling this before a successful login throws
            // before any request is sent.
            FleetListRequestModel fleetListRequest = new FleetListRequestModel() { Token = UserProfile.Token, CustomerId = UserProfile.CustomerId };
            FleetList fleetList = await _request.PostHttpAsync<FleetListRequestModel, FleetList>(BaseAddress, RemoteAngelAPI + "Fleet", fleetListRequest);
            if (fleetList != null)
            {
                // Only a non-null list is cached. A failed fetch therefore leaves the previous
                // cached list untouched, so GetCachedFleetList keeps returning the older data.
                DorteTia.Mobile.App.ApplicationManager.Set("CACHED_FLEETLIST", fleetList);
            }

            return fleetList;
        }
        #endregion GetFleetListAsync

        #region GetVehicleRouteAsync
        /// <summary>
        /// Remote Angel api "VehicleRoute"
        /// </summary>
        /// <param name="vehicleRouteRequest"></param>
        /// <returns></returns>
        public static async Task<VehicleRoute> GetVehicleRouteAsync(GetVehicleRouteRequest vehicleRouteRequest)
        {
            // The initializer copies both dates straight from the caller's request, and the checks
            // below may then reassign them.
            VehicleRouteRequestModel routeRequest = new VehicleRouteRequestModel()
            {
                Token = UserProfile.Token,
                VehicleId = vehicleRouteRequest.VehicleId,
                StartDate = vehicleRouteRequest.StartDate,
                EndDate = vehicleRouteRequest.EndDate
            };

            // A date left at default(DateTime) (midnight, 1 January of year 1) is sent as that
            // same default value, and any other date passes through unchanged. The same applies to
            // EndDate below.
            if (vehicleRouteRequest.StartDate != new DateTime())
            {
                routeRequest.StartDate = vehicleRouteRequest.StartDate;
            }
            else
            {
                routeRequest.StartDate = new DateTime();
            }

            if (vehicleRouteRequest.EndDate != new DateTime())
            {
                routeRequest.EndDate = vehicleRouteRequest.EndDate;
            }
            else
            {
                routeRequest.EndDate = new DateTime();
            }

            return await _request.PostHttpAsync<VehicleRouteRequestModel, VehicleRoute>(BaseAddress, RemoteAngelAPI + "VehicleRoute", routeRequest);
        }
        #endregion GetVehicleRouteAsync

        #region GetRefuelingLogAsync
        /// <summary>
        /// Remote Angel api "RefuelingLog"
        /// </summary>
        /// <param name="refuelingLogRequest"></param>
        /// <returns></returns>
        public static async Task<RefuelingLog> GetRefuelingLogAsync(GetRefuelingLogRequest refuelingLogRequest)
        {
            // In this model the session token goes into the Cookie property rather than a Token
            // property.
            RefuelingLogRequestModel request = new RefuelingLogRequestModel()
            {
                Cookie = UserProfile.Token,
                VehicleId = refuelingLogRequest.VehicleId,
                RefuelingMonth = refuelingLogRequest.RefuelingMonth
            };
            return await _request.PostHttpAsync<RefuelingLogRequestModel, RefuelingLog>(BaseAddress, RemoteAngelAPI + "RefuelingLog", request);
        }
        #endregion GetRefuelingLogAsync

        #region PostRefillAsync
        /// <summary>
        /// Remote Angel api "Refill"
        /// </summary>
        /// <param name="refillRequest"></param>
        /// <returns></returns>
        public static async Task<Refill> PostRefillAsync(GetRefillRequest refillRequest)
        {
            // Every refill detail is copied as given, with no validation, and the session token is
            // sent as Cookie.
            RefillRequestModel request = new RefillRequestModel()
            {
                Cookie = UserProfile.Token,
                VehicleId = refillRequest.VehicleId,
                Liters = refillRequest.Liters,
                Amount = refillRequest.Amount,
                IsFullUp = refillRequest.IsFullUp,
                IsRealTime = refillRequest.IsRealTime,
                Latitude = refillRequest.Latitude,
                Longitude = refillRequest.Longitude,
                Place = refillRequest.Place,
                Description = refillRequest.Description
            };
            return await _request.PostHttpAsync<RefillRequestModel, Refill>(BaseAddress, RemoteAngelAPI + "Refill", request);
        }
        #endregion PostRefillAsync

        #region DeviceSettings
        /// <summary>
        /// DeviceSettingsList
        /// </summary>
        /// <param name="commandId"></param>
        /// <returns></returns>
        public static async Task<DeviceSettingsList> DeviceSettingsList(int commandId)
        {
            // The commandId is forwarded as given, together with the logged-in customer and token.
            DeviceSettingsListRequestModel requestModel = new DeviceSettingsListRequestModel();
            requestModel.CommandId = commandId;
            requestModel.CustomerId = UserProfile.CustomerId;
            requestModel.Token = UserProfile.Token;

            return await _request.PostHttpAsync<DeviceSettingsListRequestModel, DeviceSettingsList>(BaseAddress, RemoteAngelAPI + "DeviceSettingsList", requestModel);
        }
        #endregion DeviceSettings

        #region SetPrivacy
        /// <summary>
        /// SetPrivacy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static async Task<SetPrivacyResult> SetPrivacy(SetPrivacyRequestModel request)
        {
            // This overwrites CustomerId and Token on the caller's own request object before
            // posting. The caller will see those values set after the call.
            request.CustomerId = UserProfile.CustomerId;
            request.Token = UserProfile.Token;
            return await _request.PostHttpAsync<SetPrivacyRequestModel, SetPrivacyResult>(BaseAddress, RemoteAngelAPI + "SetPrivacyStatus", request);
        }
        #endregion SetPrivacy

        public static UserProfile GetUserProfile()
        {
            return UserProfile;
        }
        #region GetVehicleMaintenancesList
        /// <summary>
        /// Maintenances api "GetVehicleMaintenancesList"
        /// </summary>
        /// <returns></returns>
        public static async Task<List<VehicleMaintenance>> GetVehicleMaintenancesList()
        {
            // This call uses the MaintenancesAPI prefix rather than RemoteAngelAPI.
            VehicleMaintenancesListModel requestModel = new VehicleMaintenancesListModel()
            {
                CustomerId = UserProfile.CustomerId,
                Token = UserProfile.Token
            };

            List<VehicleMaintenance> vehicleMaintenances = await _request.PostHttpAsync<VehicleMaintenancesListModel, List<VehicleMaintenance>>(BaseAddress, MaintenancesAPI + "GetVehicleMaintenancesList", requestModel);
            // The result is cached even when it is an empty list, as long as it is not null.
            if (vehicleMaintenances != null)
            {
                DorteTia.Mobile.App.ApplicationManager.Set("CACHED_MAINTENANCESLIST", vehicleMaintenances);
            }

            return vehicleMaintenances;
        }
        #endregion GetVehicleMaintenancesList

        #region GetDeadlinesList
        /// <summary>
        /// Maintenances api "GetDeadlinesList"
        /// </summary>
        /// <returns></returns>
        public static async Task<List<Deadline>> GetDeadlinesList()
        {
            DeadlinesListModel requestModel = new DeadlinesListModel()
            {
                CustomerId = UserProfile.CustomerId,
                Token = UserProfile.Token
            };

            // Deadlines come from the ScheduledEventAPI prefix with the operation "GetList".
            List<Deadline> deadlines = await _request.PostHttpAsync<DeadlinesListModel, List<Deadline>>(BaseAddress, ScheduledEventAPI + "GetList", requestModel);
            // Unlike the maintenance list, an empty result is not cached. After a fetch that
            // returns no deadlines, the earlier cached list stays in place.
            if (deadlines != null && deadlines.Count != 0)
                DorteTia.Mobile.App.ApplicationManager.Set("CACHED_SCHEDULEDEVENT", deadlines);

            return deadlines;
        }
        #endregion GetDeadlinesList

        #region CreateVehicleMaintenance
		// When adding a new one
        public static async Task<Guid> CreateVehicleMaintenance(Views.VehicleMaintenanceItem vehicleMaintenanceItem)
        {
            // The vehicle comes from NavigationController.MaintenanceVehicleId, not from the item.
            // That value must be set to the intended vehicle before this call. The Guid returned
            // is whatever the service sends back.
            CreateVehicleMaintenanceModel requestModel = new CreateVehicleMaintenanceModel()
            {
                MaintenanceTypeId = vehicleMaintenanceItem.IdTipoManutenzione,
                CustomerId = UserProfile.CustomerId,
                VehicleId = NavigationController.MaintenanceVehicleId,
                ExpiryKilometers = vehicleMaintenanceItem.KilometriScadenza,
                ExpiryDate = vehicleMaintenanceItem.DataScadenza,
                MaintenanceStatus = vehicleMaintenanceItem.StatoManutenzione,
                Description = vehicleMaintenanceItem.Descrizione,
                Notes = vehicleMaintenanceItem.Note,
                IsAlertSmsEnabled = vehicleMaintenanceItem.NotificaSmsAbilitata,
                IsAlertEmailEnabled = vehicleMaintenanceItem.NotificaEmailAbilitata,
                AlertOffset = vehicleMaintenanceItem.PreAllarmi,
                Token = UserProfile.Token,
            };
            return await _request.PostHttpAsync<CreateVehicleMaintenanceModel, Guid>(BaseAddress, MaintenancesAPI + "CreateVehicleMaintenance", requestModel);
        }
        #endregion CreateVehicleMaintenance

        #region UpdateVehicleMaintenance
        // When updating an existing one
        public static async Task<Guid> UpdateVehicleMaintenance(Views.VehicleMaintenanceItem vehicleMaintenanceItem)
        {
            // The update is keyed by the item's Id alone, so no customer or vehicle is sent, and
            // neither can be changed through this call.
            UpdateMaintenanceModel requestModel = new UpdateMaintenanceModel()
            {
                Id = vehicleMaintenanceItem.Id,
                MaintenanceTypeId = vehicleMaintenanceItem.IdTipoManutenzione,
                ExpiryKilometers = vehicleMaintenanceItem.KilometriScadenza,
                ExpiryDate = vehicleMaintenanceItem.DataScadenza,
                Description = vehicleMaintenanceItem.Descrizione,
                Notes = vehicleMaintenanceItem.Note,
                IsAlertSmsEnabled = vehicleMaintenanceItem.NotificaSmsAbilitata,
                IsAlertEmailEnabled = vehicleMaintenanceItem.NotificaEmailAbilitata,
                MaintenanceStatus = vehicleMaintenanceItem.StatoManutenzione,
                AlertOffset = vehicleMaintenanceItem.PreAllarmi,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<UpdateMaintenanceModel, Guid>(BaseAddress, MaintenancesAPI + "UpdateVehicleMaintenance", requestModel);
        }
        #endregion UpdateVehicleMaintenance

        #region DeleteVehicleMaintenance
        // When deleting a vehicle Maintenance
        public static async Task<Guid> DeleteVehicleMaintenance(Views.VehicleMaintenanceItem vehicleMaintenanceItem)
        {
            // Only the item's Id and the token are sent; the rest of the item is ignored.
            DeleteVehicleMaintenanceModel requestModel = new DeleteVehicleMaintenanceModel()
            {
                Id = vehicleMaintenanceItem.Id,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<DeleteVehicleMaintenanceModel, Guid>(BaseAddress, MaintenancesAPI + "DeleteVehicleMaintenance", requestModel);
        }
        #endregion DeleteVehicleMaintenance

        #region CompleteVehicleMaintenance
        // When completing a vehicle Maintenance
        public static async Task<Guid> CompleteVehicleMaintenance(Views.VehicleMaintenanceItem vehicleMaintenanceItem)
        {
            // Completing and repeating post to the same endpoint and differ only in
            // IsMaintenanceRescheduled, which is false here. Both send the item's expiry
            // kilometers and date.
            CompleteVehicleMaintenanceModel requestModel = new CompleteVehicleMaintenanceModel()
            {
                Id = vehicleMaintenanceItem.Id,
                IsMaintenanceRescheduled = false,
                ExpiryKilometers = vehicleMaintenanceItem.KilometriScadenza,
                ExpiryDate = vehicleMaintenanceItem.DataScadenza,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<CompleteVehicleMaintenanceModel, Guid>(BaseAddress, MaintenancesAPI + "CompleteVehicleMaintenance", requestModel);
        }
        #endregion CompleteVehicleMaintenance

        #region RepeatVehicleMaintenance
        //  When repeating a vehicle Maintenance (instead of complete)
        public static async Task<Guid> RepeatVehicleMaintenance(Views.VehicleMaintenanceItem vehicleMaintenanceItem)
        {
            // IsMaintenanceRescheduled set to true asks the same CompleteVehicleMaintenance
            // endpoint to reschedule the maintenance rather than close it.
            CompleteVehicleMaintenanceModel requestModel = new CompleteVehicleMaintenanceModel()
            {
                Id = vehicleMaintenanceItem.Id,
                IsMaintenanceRescheduled = true,
                ExpiryKilometers = vehicleMaintenanceItem.KilometriScadenza,
                ExpiryDate = vehicleMaintenanceItem.DataScadenza,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<CompleteVehicleMaintenanceModel, Guid>(BaseAddress, MaintenancesAPI + "CompleteVehicleMaintenance", requestModel);
        }
        #endregion RepeatVehicleMaintenance

        #region UpdateDeadline
        public static async Task<Guid> UpdateDeadline(Views.DeadlineItem updatedDeadline)
        {
            // The deadline's Status is taken from the item's StatoManutenzione, the same property
            // the maintenance calls use for MaintenanceStatus.
            UpdateDeadlineModel requestModel = new UpdateDeadlineModel()
            {
                Id = updatedDeadline.Id,
                ExpiryDate = updatedDeadline.DataScadenza,
                Description = updatedDeadline.Descrizione,
                Notes = updatedDeadline.Note,
                IsAlertSmsEnabled = updatedDeadline.NotificaSmsAbilitata,
                IsAlertEmailEnabled = updatedDeadline.NotificaEmailAbilitata,
                Status = updatedDeadline.StatoManutenzione,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<UpdateDeadlineModel, Guid>(BaseAddress, ScheduledEventAPI + "Update", requestModel);
        }
        #endregion UpdateDeadline

        #region CreateDeadline
        public static async Task<Guid> CreateDeadline(Views.DeadlineItem createdDeadline)
        {
            // Unlike UpdateDeadline, creation sends the logged-in CustomerId, and the new deadline
            // has no Id until the service returns one.
            CreateDeadlineModel requestModel = new CreateDeadlineModel()
            {
                CustomerId = UserProfile.CustomerId,
                ExpiryDate = createdDeadline.DataScadenza,
                Description = createdDeadline.Descrizione,
                Notes = createdDeadline.Note,
                IsAlertSmsEnabled = createdDeadline.NotificaSmsAbilitata,
                IsAlertEmailEnabled = createdDeadline.NotificaEmailAbilitata,
                Status = createdDeadline.StatoManutenzione,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<CreateDeadlineModel, Guid>(BaseAddress, ScheduledEventAPI + "Create", requestModel);
        }
        #endregion CreateDeadline

        #region DeleteDeadline
        // When deleting 
        public static async Task<bool> DeleteDeadline(Views.DeadlineItem deletedDeadline)
        {
            // Unlike the other write calls, delete returns a bool deserialized from the response
            // rather than a Guid.
            DeleteDeadlineModel requestModel = new DeleteDeadlineModel()
            {
                Id = deletedDeadline.Id,
                Token = UserProfile.Token
            };
            return await _request.PostHttpAsync<DeleteDeadlineModel, bool>(BaseAddress, ScheduledEventAPI + "Delete", requestModel);
        }
        #endregion DeleteDeadline

        #region GetConfiguration
        /// <summary>
        /// Get Configuration
        /// </summary>
        /// <returns></returns>
        public static async Task<Configuration> GetConfiguration()
        {
            // The configuration request carries only the session token and is posted under the
            // MaintenancesAPI prefix.
            GetAlertOffsetListModel requestModel = new GetAlertOffsetListModel
            {
                Token = UserProfile.Token
            };

            Configuration configuration = await _request.PostHttpAsync<GetAlertOffsetListModel, Configuration>(BaseAddress, MaintenancesAPI + "GetConfiguration", requestModel);
			// A null result is not cached, so an earlier cached configuration survives a failed
			// fetch.
			if (configuration != null)
			{
				DorteTia.Mobile.App.ApplicationManager.Set("CACHED_CONFIGURATION", configuration);
			}
            return configuration;
        }
        #endregion GetConfiguration
    }
}
