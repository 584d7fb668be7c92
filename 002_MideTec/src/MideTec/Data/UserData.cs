/*
 * Data-access class for User records, with all behavior inherited from DataAccess<User>.
 */
using DorteTia.Mobile.DataAccess;

using MideTec.Models;

namespace MideTec.Data
{
    public class UserData:DataAccess<User>
    {
        public UserData()
            : base()
        {
        }
    }
}
