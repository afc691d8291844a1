namespace MiviVel
{
    /// <summary>
    /// An analytics object's velocity, kept until its class is read.
    /// </summary>
    public class IxdalinIVAObject
    {
        public int ObjectId { get; set; }
        public float Velocity { get; set; }
        public float Area { get; set; }
    }
}
