using System;

namespace MiviVel
{
    /// <summary>
    /// An event found in a camera's metadata, on its way from the parser to the database.
    /// </summary>
    public class IxdalinMetadata
    {
        /// <summary>
        /// The camera's Guid.
        /// </summary>
        public Guid CameraName { get; set; }
        public DateTime EventTime { get; set; }
        public string EventType { get; set; }

        /// <summary>
        /// The scene description, or the notification's topic.
        /// </summary>
        public string CustomTag { get; set; }
        public int HumanSpeed { get; set; }
        public int VehicleSpeed1 { get; set; }
        public int VehicleSpeed2 { get; set; }
        public int VehicleSpeed3 { get; set; }
        public int CarCount { get; set; }
        public int TruckCount { get; set; }
        public int BusCount { get; set; }
        public int BikeCount { get; set; }
        public int HumanCount { get; set; }
        public IxdalinONVIFBoundingBox boundingBox { get; set; }

        /// <summary>
        /// The thumbnail, base64.
        /// </summary>
        public string Snapshot { get; set; }
    }
}
