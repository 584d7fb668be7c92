

/*
 * Refill outcome: a registered flag plus an int ErrorCode.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class Refill
	{
		public Refill()
		{
		}

		public virtual bool IsRefillRegistered { get; set; }
		public virtual int ErrorCode { get; set; }
	}
}
