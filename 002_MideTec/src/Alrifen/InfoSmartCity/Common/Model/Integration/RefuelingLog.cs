/*
 * Refuelling log response. RefuelingLog wraps Refueling entries, each an int id and a date, with
 * partial kilometres and fuel level kept as strings.
 */
using System;
using System.Collections.Generic;



namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class RefuelingLog
	{
		public RefuelingLog()
		{
		}

		public virtual List<Refueling> RefuelingList { get; set; }
	}

	public class Refueling
	{
		public Refueling()
		{
		}

		public virtual int RefuelingId { get; set; }

		public virtual DateTime Date { get; set; }

		public virtual string PartialKm { get; set; }

		public virtual string FuelLevel { get; set; }
	}
}
