/*
 * Carries an identifier and a token, both unset until the caller assigns them.
 */
using System;
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
    public class DeleteDeadlineModel
    {
        public DeleteDeadlineModel(){

		}
		

		public virtual Guid Id { get; set; }

		public virtual string Token { get; set; }
	}
}
