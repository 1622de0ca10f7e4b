using System.Globalization;
using Aid.Utility;
using Aid.Utility.Common;

namespace Aid.GeoInfo
{
    /// <summary>
    /// A point of a shape: its UTM and latitude/longitude positions, kept in step, and the times it was made and last
    /// moved. Written as one TSV row: CreatedDateTime ModifiedDateTime Lat Lon Z UtmX UtmY UtmZone.
    /// </summary>
    public class GeoPoint
    {
        private UtmPoint _UtmPoint = UtmPoint.Zero;
        private LatLonPoint _LatLonPoint = LatLonPoint.Zero;

        /// <summary>Raised on every change of position with the new and the last UTM point.</summary>
        public event EventHandler<GeoPointPositionChangedMessagingEventArgs> PointChanged;

        public DateTime CreatedDateTime { get; set; }
        public DateTime ModifiedDateTime { get; set; }

        public GeoPoint()
        {
            CreatedDateTime = ModifiedDateTime = DateTimeProxy.Now;
        }

        /// <summary>A copy of the position and times; the PointChanged handlers are not copied.</summary>
        public GeoPoint(GeoPoint p)
        {
            _UtmPoint = p._UtmPoint;
            _LatLonPoint = p._LatLonPoint;
            CreatedDateTime = p.CreatedDateTime;
            ModifiedDateTime = p.ModifiedDateTime;
        }

        public UtmPoint UtmPoint
        {
            get => _UtmPoint;
            set => SetPosition(value, value.ToLatLonPoint());
        }

        /// <summary>Setting it puts the UTM point in the zone the latitude/longitude lies in.</summary>
        public LatLonPoint LatLonPoint
        {
            get => _LatLonPoint;
            set => SetPosition(value.ToUtmPoint(), value);
        }

        private void SetPosition(UtmPoint utmPoint, LatLonPoint latLonPoint)
        {
            if (utmPoint == _UtmPoint && latLonPoint == _LatLonPoint)
            {
                return;
            }
            UtmPoint last = _UtmPoint;
            _UtmPoint = utmPoint;
            _LatLonPoint = latLonPoint;
            ModifiedDateTime = DateTimeProxy.Now;
            PointChanged?.Invoke(this, new GeoPointPositionChangedMessagingEventArgs(utmPoint, last));
        }

        /// <summary>Takes the position and times of <paramref name="p"/>; this point's handlers stay.</summary>
        public void OverWriteWith(GeoPoint p)
        {
            SetPosition(p._UtmPoint, p._LatLonPoint);
            CreatedDateTime = p.CreatedDateTime;
            ModifiedDateTime = p.ModifiedDateTime;
        }

        /// <summary>
        /// Reads the columns of <see cref="ToString"/> by name. UtmX, UtmY and UtmZone give the position (Lat and Lon
        /// are taken as written beside them); with Lat and Lon alone the UTM point is worked out. Bad numbers throw
        /// FormatException.
        /// </summary>
        public void Restore(string[] keys, string[] values)
        {
            double? lat = null, lon = null, x = null, y = null;
            double z = 0;
            UtmZone? zone = null;
            DateTime? created = null, modified = null;
            for (int i = 0; i < Math.Min(keys.Length, values.Length); i++)
            {
                string value = values[i];
                switch (keys[i])
                {
                    case "CreatedDateTime": created = value.ToLocalDateTime(); break;
                    case "ModifiedDateTime": modified = value.ToLocalDateTime(); break;
                    case "Lat": lat = ParseDouble(value); break;
                    case "Lon": lon = ParseDouble(value); break;
                    case "Z": z = ParseDouble(value); break;
                    case "UtmX": x = ParseDouble(value); break;
                    case "UtmY": y = ParseDouble(value); break;
                    case "UtmZone": zone = UtmZone.Parse(value); break;
                }
            }

            if (x.HasValue && y.HasValue && zone.HasValue)
            {
                var utm = new UtmPoint(x.Value, y.Value, z, zone.Value);
                SetPosition(utm, lat.HasValue && lon.HasValue ? new LatLonPoint(lat.Value, lon.Value, z) : utm.ToLatLonPoint());
            }
            else if (lat.HasValue && lon.HasValue)
            {
                LatLonPoint = new LatLonPoint(lat.Value, lon.Value, z);
            }
            CreatedDateTime = created ?? CreatedDateTime;
            ModifiedDateTime = modified ?? ModifiedDateTime;
        }

        private static double ParseDouble(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static string Format(double d) => d.ToString("R", CultureInfo.InvariantCulture);

        public override string ToString() => string.Join("\t",
            CreatedDateTime.ToUTCString(), ModifiedDateTime.ToUTCString(),
            Format(_LatLonPoint.Lat), Format(_LatLonPoint.Lon), Format(_UtmPoint.Z),
            Format(_UtmPoint.X), Format(_UtmPoint.Y), _UtmPoint.Zone.ToString());
    }
}
