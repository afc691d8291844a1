namespace MiviVel
{
    /// <summary>
    /// An object's bounding box, from 0.0 to 1.0 on each axis, Y growing downward.
    /// </summary>
    public class IxdalinONVIFBoundingBox
    {
        public long ObjectId { get; set; }

        /// <summary>
        /// The frame's UTC time.
        /// </summary>
        public long Ticks { get; set; }
        public double left { get; set; }
        public double top { get; set; }
        public double right { get; set; }
        public double bottom { get; set; }
    }
}
