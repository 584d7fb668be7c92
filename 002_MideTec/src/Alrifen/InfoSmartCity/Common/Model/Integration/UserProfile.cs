/*
 * User profile holding credentials, session and customer ids, and a Token.
 */
using System.Collections.Generic;

using SQLite;

using Alrifen.InfoSmartCity.Common.Model;

namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
	public class UserProfile
	{
		public UserProfile()
		{
		}

		public virtual string Username { get; set; }

		public virtual string Password { get; set; }

		public virtual bool IsAuthenticated { get; set; }

		public virtual int CustomerId { get; set; }

		public virtual int SessionId { get; set; }

		/// <summary>
		/// The SQLite Ignore attribute keeps this list out of the table mapping, so it is not
		/// stored and a row read back has it null.
		/// </summary>
		[Ignore]
		public virtual List<ServiceDictionary> FeaturesEnabled { get; set; }

		public virtual string Token { get; set; }
		
		public virtual int CustomerTypeId { get; set; }
	}
}
