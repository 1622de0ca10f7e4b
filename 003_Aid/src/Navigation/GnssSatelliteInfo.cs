namespace Aid.Navigation
{
    /// <summary>One satellite seen by a receiver.</summary>
    public class GnssSatelliteInfo
    {
        public bool IsValid { get; set; }
        public int SatelliteId { get; protected set; }
        /// <summary>Carrier to noise ratio, dBHz.</summary>
        public int CarrerToNoiseRatio { get; protected set; }
        /// <summary>Degrees above the horizon.</summary>
        public int Elevation { get; protected set; }
        /// <summary>Degrees clockwise from north.</summary>
        public int Azimuth { get; protected set; }
    }
}
