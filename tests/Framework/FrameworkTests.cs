/*
 * Exercises the mobile framework directly, without going through the login flow: app start-up,
 * SQLite data access, SHA-1 hashing, batched change notification in an observable collection, map
 * pin clustering and great-circle distance. Boot is public so other tests can start the framework
 * the same way. The data access test registers a temporary database through DependencyService
 * before it creates any DataAccess, so every access in that test reads and writes one new file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DorteTia.Mobile;
using DorteTia.Mobile.DataAccess;
using DorteTia.Mobile.Geo;
using DorteTia.Mobile.Geo.QuadTree;
using DorteTia.Mobile.Model;
using SQLite;
using Xamarin.Forms;
using Xunit;
using Point = DorteTia.Mobile.Model.Point;

namespace MideTec.Tests.Framework
{
    public class FrameworkTests
    {
        /// <summary>
        /// Creates the framework's App as the program does, which boots the scripts once; the
        /// application on the device stays the current one.
        /// </summary>
        public static void Boot()
        {
            Ui.Run(() =>
            {
                var current = Xamarin.Forms.Application.Current;
                new DorteTia.Mobile.App();
                // Constructing an Application makes it current in Xamarin.Forms, so the earlier
                // one is put back; when none was current, the new App stays current.
                if (current != null)
                    Xamarin.Forms.Application.Current = current;
            });
        }

        [Fact]
        public void The_app_constructor_boots_the_scripts()
        {
            Boot();

            // Both flags must read true as soon as Boot returns, so a boot that had started but
            // not finished fails the second check.
            Assert.Equal(true, DorteTia.Mobile.App.ApplicationManager.Get("boot_started"));
            Assert.Equal(true, DorteTia.Mobile.App.ApplicationManager.Get("boot_finished"));
        }

        public class Row
        {
            /// <summary>
            /// SQLite fills Id on insert, so rows are posted without one and each gets its own key.
            /// </summary>
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Name { get; set; }
        }

        private class TempDatabase : IGetConnectionString
        {
            /// <summary>
            /// Each instance names a new GUID file in the temp folder, so the test starts on an
            /// empty database and never sees rows left by another run.
            /// </summary>
            private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
            public string GetConnectionString() => _path;
        }

        [Fact]
        public void DataAccess_stores_reads_and_deletes_rows()
        {
            // Registered before any DataAccess exists, so the instances below resolve this
            // connection string and share the one file.
            Ui.Run(() => DependencyService.RegisterSingleton<IGetConnectionString>(new TempDatabase()));

            var dataAccess = new DataAccess<Row>();
            // An empty table gives null rather than throwing.
            Assert.Null(dataAccess.GetFirstItem());
            dataAccess.PostItem(new Row { Name = "first" });
            dataAccess.PostItem(new Row { Name = "second" });

            // A second DataAccess instance sees the rows, so they were written to the file and not
            // kept in the first instance; the first row posted is the one returned.
            Assert.Equal("first", new DataAccess<Row>().GetFirstItem().Name);
            Assert.Equal(new[] { "first", "second" }, dataAccess.GetItems().Select(r => r.Name));
            dataAccess.DeleteAll<Row>();
            Assert.Empty(dataAccess.GetItems());
        }

        [Fact]
        public void SHA1_gives_the_hex_digest_of_the_utf8_text()
        {
            // The expected value is a lowercase hexadecimal digest with no separators, so
            // CalculateHash must return exactly that form.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", new DorteTia.Mobile.Crypto.SHA1().CalculateHash("abc"));
        }

        [Fact]
        public void A_suspended_collection_raises_one_reset_when_resumed()
        {
            var collection = new SmartObservableCollection<int>();
            var events = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => events.Add(e.Action);

            // Between suspend and resume, the three adds and the Clear change the items without
            // raising events; resuming raises one Reset, and the list then holds only 3, the state
            // after the last change.
            collection.SuspendCollectionChangeNotification();
            collection.Add(1);
            collection.Add(2);
            collection.Clear();
            collection.Add(3);
            Assert.Empty(events);
            collection.ResumeCollectionChangeNotification();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal(new[] { 3 }, collection);
        }

        /// <summary>
        /// A minimal clustering manager: drawing does nothing, CreateCoordinate puts latitude in X
        /// and longitude in Y, and the scale factor equals the zoom scale, so the number passed
        /// below is used unchanged.
        /// </summary>
        internal class Clustering : ClusteringManager<string, object, Point>
        {
            public override void DisplayAnnotations(IEnumerable<string> annotations, object mapView) { }
            public override Point CreateCoordinate(double latitude, double longitude) => new Point(latitude, longitude);
            public override double FBScaleFactorForZoomScale(double zoomScale) => zoomScale;
        }

        [Fact]
        public void Close_pins_cluster_at_their_mean_and_a_far_one_stays_alone()
        {
            var pins = new[]
            {
                new PinPoint<string, Point>("a", new Point(41.90, 12.50)),
                new PinPoint<string, Point>("b", new Point(41.92, 12.52)),
                new PinPoint<string, Point>("c", new Point(41.94, 12.54)),
                new PinPoint<string, Point>("milan", new Point(45.46, 9.19)),
            };
            var clustering = new Clustering();
            clustering.SetAnnotations(pins);

            // At zoom scale 1 the three close pins form one cluster and the far pin stays a plain
            // PinPoint, which gives two entries.
            var shown = clustering.ClusteredAnnotationsWithinMapRect(new MapRect(35, 5, 48, 20), 1);

            Assert.Equal(2, shown.Count);
            var cluster = Assert.Single(shown.OfType<AnnotationCluster<string, Point>>());
            Assert.Equal(new[] { "a", "b", "c" }, cluster.Annotations.Select(a => a.Annotation).OrderBy(a => a));
            // The cluster sits at the mean of its members: latitude (41.90 + 41.92 + 41.94) / 3 =
            // 41.92 and longitude (12.50 + 12.52 + 12.54) / 3 = 12.52, checked to six decimals.
            Assert.Equal(41.92, cluster.Coordinate.X, 6);
            Assert.Equal(12.52, cluster.Coordinate.Y, 6);
            Assert.Equal("milan", shown.Single(p => !(p is AnnotationCluster<string, Point>)).Annotation);

            // At a finer grid the three close pins fall into cells of their own.
            Assert.Equal(4, clustering.ClusteredAnnotationsWithinMapRect(new MapRect(35, 5, 48, 20), 100).Count);
        }

        [Fact]
        public void LatLon_gives_the_great_circle_distance()
        {
            var cambridge = new LatLon(52.205, 0.119);
            var paris = new LatLon(48.857, 2.351);

            // With a radius of 6371.0, the Earth's mean radius in kilometres, the result is in
            // kilometres and must match 404.3 to one decimal place.
            Assert.Equal(404.3, cambridge.DistanceTo(paris, 6371.0), 1);
            // The explicit conversion from Point must read its first value as latitude, because
            // going through Point gives the same distance.
            Assert.Equal(404.3, ((LatLon)new Point(52.205, 0.119)).DistanceTo((LatLon)new Point(48.857, 2.351), 6371.0), 1);
        }
    }
}
