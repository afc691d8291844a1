namespace PluginCommon.Filters
{
    /// <summary>
    /// The report's filter, saved with the report and sent as the query's filter data.
    /// </summary>
    public class IxdalinCameraReportFilter
    {
        public bool IsCheckedObject { get; set; }
        public bool IsMotionAlarm { get; set; }
        public bool IsCrossingLine { get; set; }
        public bool IsCheckedFace { get; set; }
        public bool IsCheckedHuman { get; set; }
        public bool IsCheckedVehicle { get; set; }
        public bool IsCheckedBus { get; set; }
        public bool IsCheckedCar { get; set; }
        public bool IsCheckedBike { get; set; }
        public bool IsCheckedBicycle { get; set; }

        /// <summary>
        /// Speed bounds as typed; empty or null means no bound.
        /// </summary>
        public string LowerSpeedValue { get; set; }
        public string UpperSpeedValue { get; set; }

        /// <summary>
        /// Position in the view's speed list.
        /// </summary>
        public int SelectedSpeedValue { get; set; }
    }
}
