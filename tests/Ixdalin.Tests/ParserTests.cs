using System;
using System.Linq;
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
        private static ONVIFMetadataParser ParseAll(string metric, params string[] frames)
        {
            var host = new TestHost();
            var parser = new ONVIFMetadataParser(host.Engine, host.AddCamera("Street", frames), metric);
            parser.FetchMetadata(DateTime.UtcNow, 1);
            foreach (var frame in frames)
            {
                parser.ParseMetadataForEvents();
            }
            return parser;
        }

        private static string[] StreetEveryFiveMinutes(int count)
        {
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
            Assert.Equal(new[] { 2, 2, 1, 0, 0 }, new[] { evt.HumanCount, evt.CarCount, evt.BusCount, evt.TruckCount, evt.BikeCount });
            Assert.Equal(new[] { humanSpeed, speed1, speed2, speed3 }, new[] { evt.HumanSpeed, evt.VehicleSpeed1, evt.VehicleSpeed2, evt.VehicleSpeed3 });
            Assert.Equal($"Class : Person count 2\nPerson speed: {humanSpeed}{metric} {humanSpeed}{metric}\nVehicle Car : count 2\n" +
                         $"Likelihood: Car Bus\nDetected speeds :  {speed1}{metric} {speed2}{metric} {speed3}{metric}", evt.CustomTag);
        }

        [Fact]
        public void EventsLeaveInBatchesOfTenWithNearDuplicatesDropped()
        {
            Assert.Empty(ParseAll("km/hr", StreetEveryFiveMinutes(9)).m_cameraEventsQueue);

            // The tenth frame repeats the ninth ten seconds later; the others are five minutes apart.
            var frames = StreetEveryFiveMinutes(10);
            frames[9] = Frames.Street(Frames.Start.AddMinutes(40).AddSeconds(10));
            var times = ParseAll("km/hr", frames).m_cameraEventsQueue.Select(e => e.EventTime).ToList();

            Assert.Equal(9, times.Count);
            Assert.DoesNotContain(Frames.Start.AddMinutes(40).AddSeconds(10), times);
        }
    }
}
