/*
 * Holds a receiver's latest fix, time, heading, attitude and signal figures as plain settable
 * properties, plus one RxStatus per kind of received data that tells whether that data still
 * arrives. Nothing here resets a value, so a value stays until overwritten even after reception
 * stops; its RxStatus tells whether it is still fresh. UpdateWith copies another instance whole,
 * including each reception time. Its second overload then replaces the heading, velocity and
 * attitude with values given by the caller.
 */
using Aid.GeoInfo;
using Aid.Utility;

namespace Aid.Navigation
{
    /// <summary>
    /// The latest state of a GNSS receiver, filled by Nmea0183Decoder and the UBX messages.
    /// Headings are degrees counter-clockwise from north; velocities are m/s.
    /// </summary>
    public class GnssProperties
    {
        /// <summary>Fix quality as GGA field 6 numbers it; NoConnection and below zero mean no receiver.</summary>
        public enum GnssStatusEnum
        {
            NoConnection = -1,
            Invalid = 0,
            Single = 1,
            Dgps = 2,
            Pps = 3,
            RtkFixed = 4,
            RtkFloat = 5,
            DeadReckoning = 6,
            Manual = 7,
            Simulation = 8,
        }

        /// <summary>When a kind of data was last received; active while it is newer than the timeout.</summary>
        public class RxStatus
        {
            /// <summary>
            /// At 3000, data last stamped at count 10000 is active until count 12999 and inactive
            /// from 13000, because the test is strictly less than.
            /// </summary>
            public const ulong DefaultTimeoutMs = 3000;
            private ulong? _LastUpdate;

            public ulong TimeoutMs { get; set; } = DefaultTimeoutMs;
            public void Update() => _LastUpdate = TimerCountUtility.TimerCount;
            /// <summary>
            /// Before the first Update, _LastUpdate is null and the status is inactive. The
            /// subtraction is unsigned, so it relies on the counter not having moved backwards
            /// since the stamp.
            /// </summary>
            public bool IsActive => _LastUpdate is ulong t && TimerCountUtility.TimerCount - t < TimeoutMs;

            /// <summary>
            /// Copying the stamp rather than calling Update keeps the copy's freshness tied to when
            /// the source really received the data.
            /// </summary>
            internal void CopyFrom(RxStatus other)
            {
                _LastUpdate = other._LastUpdate;
                TimeoutMs = other.TimeoutMs;
            }
        }

        /// <summary>
        /// Starts at NoConnection, so a fresh instance reports no receiver until a decoder sets a
        /// status.
        /// </summary>
        public GnssStatusEnum GnssStatus { get; set; } = GnssStatusEnum.NoConnection;
        public int NumOfSats { get; set; }
        public float Hdop { get; set; }
        public LatLonPoint LatLonPoint { get; set; } = LatLonPoint.Zero;
        public UtmPoint UtmPoint { get; set; } = UtmPoint.Zero;
        /// <summary>UTC time of day as hhmmss.ss.</summary>
        public float UtcTimeRaw { get; set; }
        public bool UtcTimeEnabled { get; set; }
        public int UtcDay { get; set; }
        public int UtcMonth { get; set; }
        public int UtcYear { get; set; }
        public float? SingleAntennaHeading { get; set; }
        public float SingleAntennaVelocity { get; set; }
        public float? MultiAntennaHeading { get; set; }
        public float? Pitch { get; set; }
        public float? Roll { get; set; }
        public float GeoMagHeading { get; set; }
        public bool GeoMagHeadingEnabled { get; set; }
        /// <summary>Yaw rate in degrees per second.</summary>
        public float GyroHeadingVelocity { get; set; }
        public bool GyroHeadingVelocityEnabled { get; set; }
        public int SignalStrengthAvailableSats { get; set; }
        public float SignalStrengthTotal { get; set; }
        public float SignalStrengthAverage { get; set; }
        public string LastGxggaMessage { get; set; } = string.Empty;

        public RxStatus GxggaMessageRxStatus { get; } = new RxStatus();
        public RxStatus GxvtgMessageRxStatus { get; } = new RxStatus();
        public RxStatus GxgsvMessageRxStatus { get; } = new RxStatus();
        public RxStatus GxzdaMessageRxStatus { get; } = new RxStatus();
        public RxStatus HchdmMessageRxStatus { get; } = new RxStatus();
        public RxStatus HerotMessageRxStatus { get; } = new RxStatus();
        public RxStatus PtnlGgkMessageRxStatus { get; } = new RxStatus();
        public RxStatus MultiAntennaAttitudeStatus { get; } = new RxStatus();
        public RxStatus PositionStatus { get; } = new RxStatus();
        public RxStatus SingleAntennaHeadingAndVelocityStatus { get; } = new RxStatus();

        /// <summary>
        /// UpdateWith pairs these by position with Zip, so both sides use this same order. A new
        /// RxStatus property must be added here, or UpdateWith will not copy it.
        /// </summary>
        private IEnumerable<RxStatus> AllRxStatus => new[]
        {
            GxggaMessageRxStatus, GxvtgMessageRxStatus, GxgsvMessageRxStatus, GxzdaMessageRxStatus, HchdmMessageRxStatus,
            HerotMessageRxStatus, PtnlGgkMessageRxStatus, MultiAntennaAttitudeStatus, PositionStatus, SingleAntennaHeadingAndVelocityStatus,
        };

        /// <summary>Copies every value and reception state of <paramref name="source"/>.</summary>
        public void UpdateWith(GnssProperties source)
        {
            GnssStatus = source.GnssStatus;
            NumOfSats = source.NumOfSats;
            Hdop = source.Hdop;
            LatLonPoint = source.LatLonPoint;
            UtmPoint = source.UtmPoint;
            UtcTimeRaw = source.UtcTimeRaw;
            UtcTimeEnabled = source.UtcTimeEnabled;
            UtcDay = source.UtcDay;
            UtcMonth = source.UtcMonth;
            UtcYear = source.UtcYear;
            SingleAntennaHeading = source.SingleAntennaHeading;
            SingleAntennaVelocity = source.SingleAntennaVelocity;
            MultiAntennaHeading = source.MultiAntennaHeading;
            Pitch = source.Pitch;
            Roll = source.Roll;
            GeoMagHeading = source.GeoMagHeading;
            GeoMagHeadingEnabled = source.GeoMagHeadingEnabled;
            GyroHeadingVelocity = source.GyroHeadingVelocity;
            GyroHeadingVelocityEnabled = source.GyroHeadingVelocityEnabled;
            SignalStrengthAvailableSats = source.SignalStrengthAvailableSats;
            SignalStrengthTotal = source.SignalStrengthTotal;
            SignalStrengthAverage = source.SignalStrengthAverage;
            LastGxggaMessage = source.LastGxggaMessage;
            // Reception states are copied too, so IsActive on this instance answers as it would on
            // the source.
            foreach (var (mine, theirs) in AllRxStatus.Zip(source.AllRxStatus)) mine.CopyFrom(theirs);
        }

        /// <summary>Copies <paramref name="source"/> with the heading, velocity and attitude that a fusion computed.</summary>
        public void UpdateWith(GnssProperties source, float singleAntennaHeading, float singleAntennaVelocity, float? multiAntennaHeading, double roll, double pitch)
        {
            // The full copy must come first; the fused values written after it replace the ones it
            // took from the source.
            UpdateWith(source);
            SingleAntennaHeading = singleAntennaHeading;
            SingleAntennaVelocity = singleAntennaVelocity;
            MultiAntennaHeading = multiAntennaHeading;
            // Roll and pitch come in as double and are narrowed to float to fit the properties.
            Roll = (float)roll;
            Pitch = (float)pitch;
        }
    }
}
