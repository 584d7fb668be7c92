using System.Collections.Generic;

using Alrifen.Binding;
using Alrifen.Binding.Client.Response;

using Alrifen.InfoSmartCity.Common.Exceptions;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	/// <summary>
	/// Fleet response wrapper. Fleet stays null when the payload has no list.
	/// </summary>
	public class FleetList
	{
		public FleetList()
		{
		}

		public virtual List<Vehicle> Fleet { get; set; }
	}
}
