/*
 * Defines a request holding only a token, a wrapper around a list of alert offsets, and the offset
 * itself with an id, a type string and a float value.
 */
using System;
using System.Collections.Generic;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class GetAlertOffsetListModel
	{
		public GetAlertOffsetListModel(){

		}

		public virtual string Token { get; set; }
	}

	public class AlertOffsetList
	{
		public AlertOffsetList()
		{

		}
		public virtual List<Alertoffset> AlertoffsetModel { get; set; }
	}

	public class Alertoffset
	{
		public virtual Guid Id { get; set; }
		public virtual string Type { get; set; }
		public virtual float Value { get; set; }
	}
}
