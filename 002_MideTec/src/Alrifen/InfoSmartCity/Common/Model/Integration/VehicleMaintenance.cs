/*
 * Maintenance listing. VehicleMaintenancesListModel requests it by customer id and Token,
 * VehicleMaintenance describes one vehicle with its Maintenance items, and each item may hold
 * AlertOffsets. A Maintenance's Guid Id has the same type as the Id used by the update, delete and
 * complete request models.
 */
using System;
using System.Collections.Generic;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class VehicleMaintenancesListModel
	{
		public VehicleMaintenancesListModel()
		{
		}

		public virtual int CustomerId { get; set; }

		public virtual string Token { get; set; }
	}

	public class VehicleMaintenance
	{
		public VehicleMaintenance()
		{
		}

		public virtual int CustomerId { get; set; }
		
		public virtual int VehicleId { get; set; }

		public virtual float ActualKilometers { get; set; }

		public virtual string BusinessName { get; set; }

		public virtual string Driver { get; set; }

		/// <summary>
		/// An int here, while Vehicle and DeviceSettings carry IconType as a string.
		/// </summary>
		public virtual int IconType { get; set; }

		public virtual string LicensePlate { get; set; }

		public virtual string Model { get; set; }

		public virtual string Brand { get; set; }

		public virtual string Fueltype { get; set; }

		public virtual DateTime MatriculationDate { get; set; }

		public virtual string VehicleCode { get; set; }

		public virtual string Status { get; set; }

		/// <summary>
		/// Null unless assigned, so check it before iterating.
		/// </summary>
		public virtual List<Maintenance> Maintenances { get; set; }

		public virtual int AlertsNumber { get; set; }
	}

	public class Maintenance
	{
		public virtual Guid Id { get; set; }

		public virtual int MaintenanceStatus { get; set; }

		public virtual bool IsAlertSmsEnabled { get; set; }
		public virtual bool IsAlertEmailEnabled { get; set; }

		public virtual string Description { get; set; }

		public virtual string Notes { get; set; }

		public virtual float? ExpiryKilometers { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual Guid MaintenanceTypeId { get; set; }

		public virtual AlertOffsets AlertOffsets { get; set; }

		public virtual int OrderID { get; set; }
	}

	/// <summary>
	/// Two float lists, KM and DD, both null until set; this class does not tie their counts to
	/// each other.
	/// </summary>
	public class AlertOffsets
	{
		public virtual List<float> KM { get; set; }
		public virtual List<float> DD { get; set; }

	}
}
