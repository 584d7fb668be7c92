/*
 * Shapes for listing deadlines. DeadlinesListModel is the request, holding customer and vehicle
 * ids plus a Token, and DeadlinesList wraps the returned Deadline items. The list and each
 * AlertOffsets property start null, so check them before iterating.
 */
using System;
using System.Collections.Generic;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class DeadlinesListModel
	{
		public DeadlinesListModel()
		{
		}

		public virtual int CustomerId { get; set; }

		public virtual int VehicleId { get; set; }

		public virtual string Token { get; set; }
	}

	public class Deadline
	{
		public Deadline()
		{
		}

		public virtual Guid Id { get; set; }

		/// <summary>
		/// Held as a string here, while the deadline request models use an int.
		/// </summary>
		public virtual string CustomerId { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual string Description { get; set; }

		public virtual string Notes { get; set; }

		public virtual bool IsAlertSmsEnabled { get; set; }
		public virtual bool IsAlertEmailEnabled { get; set; }
		
		public virtual string AlertNoticeDaysInAdvance { get; set; }
		public virtual AlertOffsets AlertOffsets { get; set; } 

		public virtual int Status { get; set; }
	}

	public class DeadlinesList
	{
		public DeadlinesList()
		{
		}

		public virtual List<Deadline> Deadlines { get; set; }
	}

}
