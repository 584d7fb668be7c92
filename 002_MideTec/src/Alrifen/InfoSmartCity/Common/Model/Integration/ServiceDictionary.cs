/*
 * Pairs a service code string with an int command id.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class ServiceDictionary
	{
		public virtual string ServiceCode { get; set; }
		public virtual int CommandId { get; set; }
	}
}
