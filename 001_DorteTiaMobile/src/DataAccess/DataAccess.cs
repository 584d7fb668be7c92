using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;

namespace DorteTia.Mobile.DataAccess
{
    /// <summary>
    /// Reads and writes rows of T in the app's SQLite file. The platform hands the file's path
    /// through IGetConnectionString; the table is created on first use.
    /// </summary>
    public class DataAccess<T> where T : class, new()
    {
        private readonly string _connectionString;

        public DataAccess()
        {
            _connectionString = DependencyService.Get<IGetConnectionString>().GetConnectionString();
            using (var connection = Open())
                connection.CreateTable<T>();
        }

        private SQLiteConnection Open()
        {
            return new SQLiteConnection(_connectionString);
        }

        public T GetFirstItem()
        {
            using (var connection = Open())
                return connection.Table<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetItems()
        {
            using (var connection = Open())
                return connection.Table<T>().ToList();
        }

        public int PostItem(T item)
        {
            using (var connection = Open())
                return connection.Insert(item);
        }

        public int DeleteAll<TItem>()
        {
            using (var connection = Open())
                return connection.DeleteAll<TItem>();
        }
    }
}
