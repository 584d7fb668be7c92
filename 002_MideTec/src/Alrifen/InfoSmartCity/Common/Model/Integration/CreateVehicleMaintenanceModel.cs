/*
 * Request bodies for the vehicle maintenance lifecycle: create, update, delete and complete, each
 * carrying a Token string. Create ties a maintenance type to a customer and a vehicle by int ids,
 * while the other three identify an existing record by Guid Id. Expiry can be given in kilometres,
 * as a date or both, since each is nullable and either may be left null.
 */
using System;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class CreateVehicleMaintenanceModel
	{
		public CreateVehicleMaintenanceModel()
		{
		}

		public virtual Guid MaintenanceTypeId { get; set; }

		public virtual int CustomerId { get; set; }

		public virtual int VehicleId { get; set; }

		public virtual float? ExpiryKilometers { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual int MaintenanceStatus { get; set; }

		public virtual string Description { get; set; }

		public virtual string Notes { get; set; }

		public virtual bool IsAlertSmsEnabled { get; set; }
		
		public virtual bool IsAlertEmailEnabled { get; set; }

		/// <summary>
		/// Null unless set, as there is no initializer, and the KM and DD lists inside AlertOffsets
		/// are likewise null by default.
		/// </summary>
		public virtual AlertOffsets AlertOffset { get; set; }

		public virtual string Token { get; set; }
	}

	/// <summary>
	/// Has no CustomerId or VehicleId, so the customer and vehicle cannot be changed through this
	/// model and only Id selects the record.
	/// </summary>
	public class UpdateMaintenanceModel
	{
		public UpdateMaintenanceModel()
		{
		}

		public virtual Guid Id { get; set; }

		public virtual Guid MaintenanceTypeId { get; set; }

		public virtual float? ExpiryKilometers { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual string Description { get; set; }

		public virtual string Notes { get; set; }

		public virtual bool IsAlertSmsEnabled { get; set; }
		public virtual bool IsAlertEmailEnabled { get; set; }

		public virtual int MaintenanceStatus { get; set; }

		public virtual AlertOffsets AlertOffset { get; set; }

		public virtual string Token { get; set; }
	}

	public class DeleteVehicleMaintenanceModel
	{
		public DeleteVehicleMaintenanceModel()
		{
		}

		public virtual Guid Id { get; set; }

		public virtual string Token { get; set; }
	}

	public class CompleteVehicleMaintenanceModel
	{
		public CompleteVehicleMaintenanceModel()
		{
		}

		public virtual Guid Id { get; set; }

		public virtual bool IsMaintenanceRescheduled { get; set; }

		public virtual float? ExpiryKilometers { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual string Token { get; set; }
	}


}
