/*
 * Route response wrapping VehiclePosition points; the list starts null.
 */
using System.Collections.Generic;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class VehicleRoute
	{
		public VehicleRoute()
		{
		}

		public virtual List<VehiclePosition> VehiclePositionsList { get; set; }
	}
}
