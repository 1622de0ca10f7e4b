using System.Globalization;

namespace Aid.GeoInfo
{
    /// <summary>Running statistics of one numeric attribute over the points of a shape.</summary>
    public class NumericAttributeStatInfo
    {
        public int Count { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public float Average { get; set; }
        /// <summary>Mean of the squared values.</summary>
        public float SQAverage { get; set; }
        /// <summary>Population standard deviation.</summary>
        public float Stdev { get; set; }
    }

    /// <summary>
    /// Describes a numeric attribute carried by every point of a shape: its name (the key in the shape), unit, display
    /// format and caption, its position in each point's value row (AttributeIndex), its column order (SortIndex), and
    /// its statistics. Written as one TSV row: Name Unit Format Caption AttributeIndex SortIndex Count MinValue MaxValue
    /// Average SqAverage Stdev.
    /// </summary>
    public class NumericAttributeInfo
    {
        public NumericAttributeInfo()
        {
        }

        public NumericAttributeInfo(string name, string unit, string format, string caption, int attributeIndex, int sortIndex)
        {
            Name = name;
            Unit = unit;
            Format = format;
            Caption = caption;
            AttributeIndex = attributeIndex;
            SortIndex = sortIndex;
        }

        public string Name { get; set; }
        public string Unit { get; set; }
        public string Format { get; set; }
        public string Caption { get; set; }
        public int AttributeIndex { get; set; }
        public int SortIndex { get; set; }
        public NumericAttributeStatInfo StatInfo { get; } = new NumericAttributeStatInfo();

        /// <summary>Reads the columns of <see cref="ToString"/> by name; bad numbers throw FormatException.</summary>
        public void Restore(string[] keys, string[] values)
        {
            for (int i = 0; i < Math.Min(keys.Length, values.Length); i++)
            {
                string v = values[i];
                switch (keys[i])
                {
                    case "Name": Name = v; break;
                    case "Unit": Unit = v; break;
                    case "Format": Format = v; break;
                    case "Caption": Caption = v; break;
                    case "AttributeIndex": AttributeIndex = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "SortIndex": SortIndex = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "Count": StatInfo.Count = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "MinValue": StatInfo.MinValue = ParseFloat(v); break;
                    case "MaxValue": StatInfo.MaxValue = ParseFloat(v); break;
                    case "Average": StatInfo.Average = ParseFloat(v); break;
                    case "SqAverage": StatInfo.SQAverage = ParseFloat(v); break;
                    case "Stdev": StatInfo.Stdev = ParseFloat(v); break;
                }
            }
        }

        private static float ParseFloat(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        public override string ToString() => string.Join("\t",
            Name, Unit, Format, Caption,
            AttributeIndex.ToString(CultureInfo.InvariantCulture), SortIndex.ToString(CultureInfo.InvariantCulture),
            StatInfo.Count.ToString(CultureInfo.InvariantCulture), StatInfo.MinValue.ToString(CultureInfo.InvariantCulture),
            StatInfo.MaxValue.ToString(CultureInfo.InvariantCulture), StatInfo.Average.ToString(CultureInfo.InvariantCulture),
            StatInfo.SQAverage.ToString(CultureInfo.InvariantCulture), StatInfo.Stdev.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>The numeric attribute values of one point, indexed by NumericAttributeInfo.AttributeIndex.</summary>
    public class NumericAttributeElement
    {
        private readonly List<float> _Values = new List<float>();

        public int Count => _Values.Count;

        public float this[int index]
        {
            get => _Values[index];
            set => _Values[index] = value;
        }

        public void AddNumericAttribute(float value) => _Values.Add(value);

        public void SetNumericAttribute(int index, float value) => _Values[index] = value;

        public void RemoveNumericAttributeAt(int index) => _Values.RemoveAt(index);

        /// <summary>The values in the order of <paramref name="sortedInfo"/>, tab-separated.</summary>
        public string ToString(List<NumericAttributeInfo> sortedInfo) =>
            string.Join("\t", sortedInfo.Select(info => _Values[info.AttributeIndex].ToString(CultureInfo.InvariantCulture)));
    }
}
