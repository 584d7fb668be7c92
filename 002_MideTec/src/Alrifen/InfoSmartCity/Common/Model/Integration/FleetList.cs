/*
 * Response wrapping a fleet's Vehicle items; the list starts null.
 */
using System.Collections.Generic;



namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class FleetList
	{
		public FleetList()
		{
		}

		public virtual List<Vehicle> Fleet { get; set; }
	}
}
