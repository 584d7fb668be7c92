/*
 * Request bodies for creating and updating a deadline, each carrying a Token string. Create names
 * the owning customer by int CustomerId, while update names the existing deadline by Guid Id
 * instead. Otherwise both hold the same fields: expiry, description and notes, SMS and email alert
 * flags, and status.
 */
using System;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class CreateDeadlineModel
	{
		public CreateDeadlineModel()
		{
		}

		public virtual int CustomerId { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual string Description { get; set; }

		public virtual string Notes { get; set; }

		public virtual bool IsAlertSmsEnabled { get; set; }
		public virtual bool IsAlertEmailEnabled { get; set; }

		public virtual int Status { get; set; }

		public virtual string Token { get; set; }
	}

	public class UpdateDeadlineModel
	{
		public UpdateDeadlineModel()
		{
		}

		public virtual Guid Id { get; set; }

		public virtual DateTime? ExpiryDate { get; set; }

		public virtual string Description { get; set; }

		public virtual string Notes { get; set; }

		public virtual bool IsAlertSmsEnabled { get; set; }
		public virtual bool IsAlertEmailEnabled { get; set; }

		public virtual int Status { get; set; }

		public virtual string Token { get; set; }
	}
}
