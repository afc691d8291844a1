/*
 * Exercises DbManager on a database created through CreateDatabase, the way PluginModule uses it:
 * events are stored for one camera, then read back through GetAllEventsWithFilters under different
 * filter combinations. The tests also cover status reporting, threshold and timestamp cleanup, and
 * the creation script. Events are stored and identified by their CustomTag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Genetec.Sdk.Plugin;
using PluginCommon.Filters;
using PluginCommon.Models;
using PluginPersistence;
using PluginPersistence.Modules;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// DbManager as PluginModule uses it, on the database the host created from its script.
    /// </summary>
    public class DbManagerTests
    {
        /// <summary>
        /// Static, so every test instance stores and searches under this same camera Guid.
        /// </summary>
        private static readonly Guid Camera = Guid.NewGuid();
        private readonly DbManager m_dbManager = TestHost.NewDbManager();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with CreateDatabase
        /// already called on its own DbManager, which StatusIsReadyOnlyOnceConfigured depends on.
        /// </summary>
        public DbManagerTests()
        {
            m_dbManager.CreateDatabase(new DatabaseConfiguration());
        }

        /// <summary>
        /// Each stored event has the shared camera and the time Frames.Start, so only the tag and
        /// speeds tell events apart; a non-positive return from AddCameraObject fails the test.
        /// </summary>
        private void Store(string tag, int humanSpeed = 0, int speed1 = 0, int speed2 = 0)
        {
            Assert.True(m_dbManager.AddCameraObject(new IxdalinCameraEvents
            {
                CameraName = Camera,
                EventTime = Frames.Start,
                CustomTag = tag,
                HumanSpeed = humanSpeed,
                VehicleSpeed1 = speed1,
                VehicleSpeed2 = speed2
            }) > 0);
        }

        /// <summary>
        /// Searches from DateTime.MinValue up to now and returns the matching tags sorted. A null
        /// result passes through unchanged, which the empty-filter check below depends on.
        /// </summary>
        private List<string> Search(IxdalinCameraReportFilter filter)
        {
            return m_dbManager.GetAllEventsWithFilters(new[] { Camera }, DateTime.MinValue, DateTime.UtcNow, filter)?
                .Select(e => e.CustomTag).OrderBy(t => t).ToList();
        }

        [Fact]
        public void StoredEventComesBackWithItsFields()
        {
            var stored = new IxdalinCameraEvents
            {
                CameraName = Camera, EventTime = Frames.Start, CustomTag = "Class : Person count 2", Snapshot = "AAEC",
                HumanSpeed = 5, VehicleSpeed1 = 36, VehicleSpeed2 = 43, VehicleSpeed3 = 29,
                CarCount = 2, BusCount = 1, TruckCount = 3, BikeCount = 4, HumanCount = 2
            };
            Assert.True(m_dbManager.AddCameraObject(stored) > 0);

            // Single fails if the human filter returns anything besides the one stored event.
            var found = m_dbManager.GetAllEventsWithFilters(new[] { Camera }, DateTime.MinValue, DateTime.UtcNow,
                new IxdalinCameraReportFilter { IsCheckedHuman = true }).Single();

            // Comparing every public property catches any field lost or altered in the round trip,
            // including Snapshot and each count.
            foreach (var property in typeof(IxdalinCameraEvents).GetProperties())
            {
                Assert.Equal(property.GetValue(stored), property.GetValue(found));
            }
        }

        [Fact]
        public void FiltersSelectByClassSpeedAndEventType()
        {
            Store("Class : Person count 1", humanSpeed: 5);
            Store("Truck : count 2", speed1: 50, speed2: 70);
            Store("Car : count 2", speed1: 30);
            Store("MotionAlarm");
            Store("CrossingLine");
            Store("ObjectInField");
            Store("Region: ObjectInField");
            Store("Face");

            // Only the car tag matches; the truck event, also a vehicle, is excluded.
            Assert.Equal(new[] { "Car : count 2" }, Search(new IxdalinCameraReportFilter { IsCheckedCar = true }));
            // With all six class boxes checked, all eight events come back, including the
            // event-type tags.
            Assert.Equal(8, Search(new IxdalinCameraReportFilter
            {
                IsCheckedHuman = true, IsCheckedVehicle = true, IsCheckedBus = true,
                IsCheckedCar = true, IsCheckedBike = true, IsCheckedBicycle = true
            }).Count);

            // The truck's second speed is in range, its first is not; the person's speed is not.
            Assert.Equal(new[] { "Truck : count 2" }, Search(new IxdalinCameraReportFilter
            {
                IsCheckedHuman = true, IsCheckedVehicle = true, LowerSpeedValue = "60", UpperSpeedValue = "80"
            }));
            // An upper bound alone is enough: the person at speed 5 is kept under "6".
            Assert.Equal(new[] { "Class : Person count 1" }, Search(new IxdalinCameraReportFilter { IsCheckedHuman = true, UpperSpeedValue = "6" }));

            Assert.Equal(new[] { "Face" }, Search(new IxdalinCameraReportFilter { IsCheckedFace = true }));
            Assert.Equal(new[] { "MotionAlarm" }, Search(new IxdalinCameraReportFilter { IsMotionAlarm = true }));
            Assert.Equal(new[] { "CrossingLine" }, Search(new IxdalinCameraReportFilter { IsCrossingLine = true }));
            // The exact "ObjectInField" tag matches, while "Region: ObjectInField" does not.
            Assert.Equal(new[] { "ObjectInField" }, Search(new IxdalinCameraReportFilter { IsCheckedObject = true }));

            // A filter with nothing checked gives null, not an empty list.
            Assert.Null(Search(new IxdalinCameraReportFilter()));
            // Speed bounds are strings, and one that is not numeric throws FormatException instead
            // of being ignored.
            Assert.Throws<FormatException>(() => Search(new IxdalinCameraReportFilter { IsCheckedCar = true, LowerSpeedValue = "fast" }));
        }

        [Fact]
        public void StatusIsReadyOnlyOnceConfigured()
        {
            Assert.Equal(DbStatus.Ready, m_dbManager.GetStatus());
            // A DbManager whose CreateDatabase was never called reports Error.
            Assert.Equal(DbStatus.Error, TestHost.NewDbManager().GetStatus());
        }

        [Fact]
        public void RetentionCleanupRemovesWhatIsPastRetention()
        {
            Store("Car");
            var all = new IxdalinCameraReportFilter { IsCheckedCar = true };

            // A threshold name that is not "Regular" removes nothing; "Regular" with 0 removes the
            // event.
            m_dbManager.DatabaseCleanup("Other", 0);
            Assert.Single(Search(all));
            Assert.Equal("Regular", m_dbManager.GetDatabaseCleanupThresholds().Single().Name);
            m_dbManager.DatabaseCleanup("Regular", 0);
            Assert.Empty(Search(all));

            Store("Car");
            // A cutoff one minute back keeps the event just stored, while a cutoff of now removes
            // it.
            m_dbManager.DeleteWithRetentionTimestamp(DateTime.UtcNow.AddMinutes(-1));
            Assert.Single(Search(all));
            m_dbManager.DeleteWithRetentionTimestamp(DateTime.UtcNow);
            Assert.Empty(Search(all));
        }

        [Fact]
        public void CreationScriptCarriesTheDatabaseName()
        {
            // The script must name the given database in its USE statement.
            Assert.Contains("USE [PluginDb_42]", m_dbManager.GetSpecificCreationScript("PluginDb_42"));
        }
    }
}
