/*
 * Maintenance type catalogue. GetMaintenanceTypesListModel requests it with only a Token, and
 * MaintenanceTypesList returns GetMaintenanceType entries. Each entry has a Guid Id, a
 * description, an icon, and default notice kilometres and days.
 */
using System;
using System.Collections.Generic;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class GetMaintenanceTypesListModel
	{
		public GetMaintenanceTypesListModel()
		{
		}

		public virtual string Token { get; set; }
	}

	public class GetMaintenanceType
	{
		public GetMaintenanceType()
		{
		}

		public virtual Guid Id { get; set; }

		public virtual string Description { get; set; }

		public virtual string Icon { get; set; }

		public virtual float DefaultNoticeKilometers { get; set; }

		public virtual float DefaultNoticeDays { get; set; }
	}

	public class MaintenanceTypesList
	{
		public MaintenanceTypesList()
		{
		}

		public virtual List<GetMaintenanceType> MaintenanceList { get; set; }
	}
}
