/*
 * Runs ONVIFMetadataParser over frames recorded in a TestHost archive. Fetched fetches the frames,
 * ParseAll then parses once per frame, and each test checks the events left in
 * m_cameraEventsQueue. The tests cover class counts and speeds in both units, release in groups of
 * ten with a near repeat dropped, objects lacking appearance or class, and bounding boxes read
 * under a comma-decimal culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using MiviVel;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// The parser as PluginModule drives it: FetchMetadata reads the archive's last minute and
    /// each ParseMetadataForEvents call parses one frame.
    /// </summary>
    public class ParserTests
    {
        private static ONVIFMetadataParser Fetched(string metric, params string[] frames)
        {
            var host = new TestHost();
            var parser = new ONVIFMetadataParser(host.Engine, host.AddCamera("Street", frames), metric);
            // TestHost records the frames five seconds before now, inside the window that ends at
            // the current time.
            parser.FetchMetadata(DateTime.UtcNow, 1);
            return parser;
        }

        private static ONVIFMetadataParser ParseAll(string metric, params string[] frames)
        {
            var parser = Fetched(metric, frames);
            // The frame itself is unused; the loop only makes one parse call per recorded frame.
            foreach (var frame in frames)
            {
                parser.ParseMetadataForEvents();
            }
            return parser;
        }

        private static string[] StreetEveryFiveMinutes(int count)
        {
            // Frame i is stamped Start plus 5·i minutes, far enough apart that none is treated as
            // a repeat.
            return Enumerable.Range(0, count).Select(i => Frames.Street(Frames.Start.AddMinutes(5 * i))).ToArray();
        }

        [Theory]
        [InlineData("km/hr", 5, 36, 43, 29)]
        [InlineData("mph", 3, 22, 27, 18)]
        public void AnalyticsFrameGivesSceneCountsAndSpeeds(string metric, int humanSpeed, int speed1, int speed2, int speed3)
        {
            var parser = ParseAll(metric, StreetEveryFiveMinutes(10));

            Assert.Equal(10, parser.m_cameraEventsQueue.Count);
            parser.m_cameraEventsQueue.TryDequeue(out var evt);
            Assert.Equal(Frames.Start, evt.EventTime);
            // Street holds two Humans, two Car vehicles (object 4 through OtherTypes only) and one
            // Bus.
            Assert.Equal(new[] { 2, 2, 1, 0, 0 }, new[] { evt.HumanCount, evt.CarCount, evt.BusCount, evt.TruckCount, evt.BikeCount });
            // The vehicle speeds match velocities 10, 12 and 8 scaled by 3.6 for km/hr (36, 43.2,
            // 28.8) or about 2.237 for mph (22.4, 26.8, 17.9), then rounded.
            Assert.Equal(new[] { humanSpeed, speed1, speed2, speed3 }, new[] { evt.HumanSpeed, evt.VehicleSpeed1, evt.VehicleSpeed2, evt.VehicleSpeed3 });
            Assert.Equal($"Class : Person count 2\nPerson speed: {humanSpeed}{metric} {humanSpeed}{metric}\nVehicle Car : count 2\n" +
                         $"Likelihood: Car Bus\nDetected speeds :  {speed1}{metric} {speed2}{metric} {speed3}{metric}", evt.CustomTag);
        }

        [Fact]
        public void EventsLeaveInBatchesOfTenWithNearDuplicatesDropped()
        {
            // Nine frames are one short of a batch, so nothing is released.
            Assert.Empty(ParseAll("km/hr", StreetEveryFiveMinutes(9)).m_cameraEventsQueue);

            // The tenth frame repeats the ninth ten seconds later; the others are five minutes apart.
            var frames = StreetEveryFiveMinutes(10);
            // The ninth frame (i = 8) is stamped Start plus 40 minutes, so this one follows it by
            // ten seconds.
            frames[9] = Frames.Street(Frames.Start.AddMinutes(40).AddSeconds(10));
            var times = ParseAll("km/hr", frames).m_cameraEventsQueue.Select(e => e.EventTime).ToList();

            Assert.Equal(9, times.Count);
            Assert.DoesNotContain(Frames.Start.AddMinutes(40).AddSeconds(10), times);
        }

        [Fact]
        public void ObjectsWithoutAppearanceOrClassLeaveTheOthersTheirSpeeds()
        {
            // Object 1 has no appearance; 2 and 3 give a velocity that no class asks for.
            var frames = Enumerable.Range(0, 10).Select(i => Frames.Analytics(Frames.Start.AddMinutes(5 * i),
                "<tt:Object ObjectId=\"1\" />",
                "<tt:Object ObjectId=\"2\"><tt:Appearance velocity=\"3\" /></tt:Object>",
                "<tt:Object ObjectId=\"3\"><tt:Appearance velocity=\"4\" /></tt:Object>",
                Frames.Object(10, 10, "Vehicle", "Car", "Car"))).ToArray();

            Assert.True(ParseAll("km/hr", frames).m_cameraEventsQueue.TryDequeue(out var evt));

            // The unclassed velocities 3 and 4 take no speed slot, so the car's velocity 10 still
            // fills VehicleSpeed1 as 36.
            Assert.Equal(new[] { 1, 36 }, new[] { evt.CarCount, evt.VehicleSpeed1 });
        }

        [Fact]
        public void ObjectBoundingBoxesAreReadWithDotDecimalsAndPolygonsSkipped()
        {
            var parser = Fetched("km/hr", Frames.Analytics(Frames.Start,
                "<tt:Transformation><tt:Translate x=\"0.1\" y=\"0.1\" /><tt:Scale x=\"0.5\" y=\"0.5\" /></tt:Transformation>",
                "<tt:Object ObjectId=\"1\"><tt:Appearance><tt:Shape><tt:Polygon><tt:Point x=\"0.1\" y=\"0.1\" /></tt:Polygon></tt:Shape></tt:Appearance></tt:Object>",
                "<tt:Object ObjectId=\"2\"><tt:Appearance><tt:Shape><tt:BoundingBox left=\"-0.2\" top=\"0.2\" right=\"0.2\" bottom=\"-0.2\" /></tt:Shape></tt:Appearance></tt:Object>"));
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent parse would
            // misread values such as 0.1.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                parser.ParseMetadata();
            }
            finally
            {
                // Restoring in finally keeps the German culture from reaching later tests on this
                // thread even if parsing throws.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Single shows that the polygon-only object yields no event; only the BoundingBox
            // object does.
            var box = Assert.Single(parser.m_cameraEventsQueue).boundingBox;
            // The expected values match scaling by 0.5, shifting by 0.1, then mapping −1..1 to
            // 0..1 with y reversed: left −0.2 becomes 0 and then 0.5, and top 0.2 becomes 0.2 and
            // then 0.4. Rounding absorbs floating-point error.
            Assert.Equal(new[] { 0.5, 0.4, 0.6, 0.5 }, new[] { box.left, box.top, box.right, box.bottom }.Select(v => Math.Round(v, 6)));
        }
    }
}
