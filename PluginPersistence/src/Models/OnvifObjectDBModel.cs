/*
 * Row shape for one camera record: a Guid stored as CameraName, the event time, a custom tag and
 * snapshot text, a human speed and three vehicle speeds, and counts of cars, buses, trucks, bikes
 * and humans.
 */
using System;

namespace PluginPersistence.Models
{
    public class OnvifObjectDBModel : DbModel
    {
        public Guid CameraName { get; set; }
        public DateTime EventTime { get; set; }
        public string CustomTag { get; set; }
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
