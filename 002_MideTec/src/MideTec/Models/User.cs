/*
 * SQLite row holding a login's username and password, keyed by an auto-incremented ID.
 */
using SQLite;

namespace MideTec.Models
{
    public class User
    {
        public User()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

    }
}
