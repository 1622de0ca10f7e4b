/*
 * Compares dotted four-part version strings so that higher versions sort first.
 */
using System;
using System.Collections.Generic;

namespace Aid.AgriBusGTools
{
	/// <summary>
	/// バージョンの比較
	/// </summary>
	public class VersionComparatorUtility:Comparer<string>
	{

		/// <summary>
		/// Each of the first four parts must parse as 0–255 and at least four must exist, or
		/// Byte.Parse or the array index throws; extra parts are ignored.
		/// </summary>
		public override int Compare(string versionA , string versionB)
		{
			string[] a_array = versionA.Split('.');
			string[] b_array = versionB.Split('.');

			int[] a_ver = new int[4] { 0, 0, 0, 0 }; //セグメント数
			int[] b_ver = new int[4] { 0, 0, 0, 0 }; //セグメント数
			int a_sum, b_sum;

			for (int i = 0; i < 4; i++) {
				a_ver[i] = Byte.Parse(a_array[i]);
				b_ver[i] = Byte.Parse(b_array[i]);
			}

			a_sum = (a_ver[0] << 24) | (a_ver[1] << 16) | (a_ver[2] << 8) | (a_ver[3]);
			b_sum = (b_ver[0] << 24) | (b_ver[1] << 16) | (b_ver[2] << 8) | (b_ver[3]);

			if (a_sum < b_sum) {
				return 1;
			} else if (a_sum > b_sum) {
				return -1;
			} else {
				return 0;
			}
		}
	}
}
