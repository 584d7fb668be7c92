/*
 * Groups alert offset entries and maintenance types into one settings object; both lists stay null
 * until assigned.
 */
using System.Collections.Generic;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class Configuration
	{
		public Configuration()
		{
		}
		public virtual List<Alertoffset> AlertoffsetList { get; set; }
		public virtual List<GetMaintenanceType> MaintenanceList { get; set; }


	}
}
