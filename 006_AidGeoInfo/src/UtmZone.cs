/*
 * Holds a UTM zone as number and hemisphere, derives it from latitude and longitude, and converts
 * to and from text such as "54N"; equality needs both fields to match.
 */
using Newtonsoft.Json;

namespace Aid.GeoInfo
{
    /// <summary>
    /// A UTM zone: its number (1-60, 0 = none) and hemisphere. Written as "54N" / "55S".
    /// </summary>
    public readonly struct UtmZone : IEquatable<UtmZone>
    {
        public int Number { get; }
        public bool IsNorth { get; }

        [JsonConstructor]
        public UtmZone(int number, bool isNorth)
        {
            Number = number;
            IsNorth = isNorth;
        }

        [JsonIgnore]
        public bool IsValid => 1 <= Number && Number <= 60;

        /// <summary>Longitude of the zone's central meridian in degrees.</summary>
        [JsonIgnore]
        public double CentralMeridian => Number * 6 - 183;

        public static UtmZone FromLatLon(double lat, double lon)
        {
            // Shifts and wraps the longitude into 0 up to 360, negative input included: lon −183
            // gives 357, so the zone is (int)(357 / 6) + 1 = 60; latitude 0 counts as north.
            double l = ((lon + 180) % 360 + 360) % 360;
            return new UtmZone(Math.Min(60, (int)(l / 6) + 1), lat >= 0);
        }

        public static UtmZone Parse(string s)
        {
            s = s.Trim();
            // The number is not range-checked, so "0N" parses to a zone whose IsValid is false; a
            // lowercase "n" throws.
            if (s.Length < 2 || !int.TryParse(s[..^1], out int n) || (s[^1] != 'N' && s[^1] != 'S'))
                throw new FormatException($"UTM zone expected: {s}");
            return new UtmZone(n, s[^1] == 'N');
        }

        public override string ToString() => $"{Number}{(IsNorth ? 'N' : 'S')}";
        public bool Equals(UtmZone other) => Number == other.Number && IsNorth == other.IsNorth;
        public override bool Equals(object? obj) => obj is UtmZone z && Equals(z);
        public override int GetHashCode() => HashCode.Combine(Number, IsNorth);
        public static bool operator ==(UtmZone a, UtmZone b) => a.Equals(b);
        public static bool operator !=(UtmZone a, UtmZone b) => !a.Equals(b);
    }
}
