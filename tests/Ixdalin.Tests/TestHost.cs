using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using AutoMapper;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Media.Video;
using PluginPersistence.Modules;
using Xunit;

// The tests share one stand-in database, which each creation empties.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixdalin.Tests
{
    /// <summary>
    /// Plays the host's part: an engine holding cameras with an ONVIF metadata stream, whose
    /// frames were recorded in the archive during the last minute, and a picture of each.
    /// </summary>
    internal class TestHost
    {
        public static readonly Guid OnvifMetadata = new Guid("b23f13aa-1f1d-4d87-865a-d1d706584504");

        public Engine Engine { get; } = new Engine();
        public List<Camera> Cameras { get; } = new List<Camera>();

        /// <summary>
        /// DbManager configures AutoMapper's static mapper, which takes one configuration a
        /// process: a test process that makes several DbManagers resets it first.
        /// </summary>
        public static DbManager NewDbManager()
        {
            Mapper.Reset();
            return new DbManager();
        }

        public Camera AddCamera(string name, params string[] frames)
        {
            var unit = new VideoUnit { Name = name + " unit" };
            var camera = new Camera { Name = name, Unit = unit.Guid };
            var stream = new MetadataStreamInfo(OnvifMetadata, Guid.NewGuid());
            camera.MetadataStreams.Add(stream);
            Engine.AddEntity(unit);
            Engine.AddEntity(camera);
            var recorded = DateTime.UtcNow.AddSeconds(-5);
            for (int i = 0; i < frames.Length; i++)
            {
                Engine.Archive.RecordFrame(stream.StreamId, recorded.AddMilliseconds(10 * i), Encoding.ASCII.GetBytes(frames[i]));
            }
            Engine.Archive.RecordPicture(camera.Guid, new Bitmap(320, 240));
            Cameras.Add(camera);
            return camera;
        }
    }

    /// <summary>
    /// ONVIF metadata documents as a camera sends them.
    /// </summary>
    internal static class Frames
    {
        private const string Namespaces = "xmlns:tt=\"http://www.onvif.org/ver10/schema\" " +
                                          "xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\" " +
                                          "xmlns:tns1=\"http://www.onvif.org/ver10/topics\"";

        public static readonly DateTime Start = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);

        public static string Analytics(DateTime utcTime, params string[] objects)
        {
            return $"<tt:MetadataStream {Namespaces}><tt:VideoAnalytics><tt:Frame UtcTime=\"{utcTime:yyyy-MM-ddTHH:mm:ssZ}\">" +
                   string.Concat(objects) + "</tt:Frame></tt:VideoAnalytics></tt:MetadataStream>";
        }

        public static string Object(int id, double velocity, string type, string otherType = null, string vehicleInfo = null)
        {
            var other = otherType == null ? "" : $"<tt:Extension><tt:OtherTypes><tt:Type>{otherType}</tt:Type></tt:OtherTypes></tt:Extension>";
            var vehicle = vehicleInfo == null ? "" : $"<tt:VehicleInfo><tt:Type>{vehicleInfo}</tt:Type></tt:VehicleInfo>";
            return $"<tt:Object ObjectId=\"{id}\"><tt:Appearance velocity=\"{velocity}\"><tt:Class><tt:ClassCandidate>" +
                   $"<tt:Type>{type}</tt:Type></tt:ClassCandidate>{other}</tt:Class>{vehicle}</tt:Appearance></tt:Object>";
        }

        public static string Notification(DateTime utcTime, string topic)
        {
            return $"<tt:MetadataStream {Namespaces}><tt:Event><wsnt:NotificationMessage><wsnt:Topic>{topic}</wsnt:Topic>" +
                   $"<wsnt:Message><tt:Message UtcTime=\"{utcTime:yyyy-MM-ddTHH:mm:ssZ}\"><tt:Data /></tt:Message></wsnt:Message>" +
                   "</wsnt:NotificationMessage></tt:Event></tt:MetadataStream>";
        }

        /// <summary>
        /// Two people, two cars and a bus, the frame's analytics of a busy street.
        /// </summary>
        public static string Street(DateTime utcTime)
        {
            return Analytics(utcTime,
                Object(1, 1.5, "Human"),
                Object(2, 1.2, "Human"),
                Object(3, 10, "Vehicle", "Car", "Car"),
                Object(4, 12, "Vehicle", "Car"),
                Object(5, 8, "Vehicle", "Bus", "Bus"));
        }
    }
}
