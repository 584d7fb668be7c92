using System.IO;
using DorteTia.Mobile;

namespace MideTec.Droid
{
    /// <summary>
    /// The app's SQLite file, in its private files folder.
    /// </summary>
    public class DatabasePath : IGetConnectionString
    {
        public string GetConnectionString()
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, App.DBName);
        }
    }
}
