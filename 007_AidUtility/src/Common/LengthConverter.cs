/*
 * Describes a named length unit by how many of that unit make one metre; Metric is the metre
 * itself, with a factor of 1.
 */
namespace Aid.Utility.Common
{
	public class LengthType
	{
		public string Name { get; set; }

		/// <summary>
		/// 1mあたりの長さ。
		/// </summary>
		public double LengthPerMeter { get; set; }

		public LengthType(string name, double lengthPerMeter)
		{
			this.Name = name;
			this.LengthPerMeter = lengthPerMeter;
		}

		public static LengthType Metric = new LengthType("Metric", 1);
	}

	public class LengthConverter
	{
		public LengthConverter()
		{
		}
	}
}
