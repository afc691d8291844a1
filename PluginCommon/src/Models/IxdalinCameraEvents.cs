using System;

namespace PluginCommon.Models
{
    /// <summary>
    /// One stored event: the camera, its time, the scene description and the counts and speeds
    /// found in it.
    /// </summary>
    public class IxdalinCameraEvents
    {
        /// <summary>
        /// The camera's Guid.
        /// </summary>
        public Guid CameraName { get; set; }
        public DateTime EventTime { get; set; }
        public string CustomTag { get; set; }

        /// <summary>
        /// The thumbnail, base64.
        /// </summary>
        public string Snapshot { get; set; }
        public int HumanSpeed { get; set; }
        public int VehicleSpeed1 { get; set; }
        public int VehicleSpeed2 { get; set; }
        public int VehicleSpeed3 { get; set; }
        public int CarCount { get; set; }
        public int BusCount { get; set; }
        public int TruckCount { get; set; }
        public int BikeCount { get; set; }
        public int HumanCount { get; set; }
    }
}
