/*
 * Parses, compares and prints version numbers. Both Compare methods turn two versions into a
 * CompareTo sign and let Holds test that sign against the chosen operator.
 */
using System;
using System.Globalization;

namespace Zenvoro.Content
{
	/// <summary>
	/// A version number of the form "major" or "major.minor".
	/// </summary>
	public class MajMinBuildInfo : IMajMinBuildInfo
	{
		public MajMinBuildInfo(int major, int? minor = null)
		{
			MajorNumber = major;
			MinorNumber = minor;
		}

		public int MajorNumber { get; private set; }

		public int? MinorNumber { get; private set; }

		public static bool TryParse(string text, out MajMinBuildInfo info)
		{
			info = null;
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			// The text is trimmed, then split on dots. "1.2.3" gives three parts and is refused,
			// and "3." gives an empty minor part that fails to parse.
			string[] parts = text.Trim().Split('.');
			int major;
			int minor;
			// Parsing uses the invariant culture with NumberStyles.Integer, so a leading sign is
			// accepted: "-1.2" parses as major -1, minor 2.
			if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out major))
			{
				return false;
			}
			if (parts.Length == 1)
			{
				info = new MajMinBuildInfo(major);
				return true;
			}
			if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minor))
			{
				return false;
			}
			info = new MajMinBuildInfo(major, minor);
			return true;
		}

		/// <summary>
		/// Compares major and minor numbers (a missing minor number counts as 0): true when "a cmp b" holds.
		/// </summary>
		public static bool Compare(IMajMinBuildInfo a, IMajMinBuildInfo b, ComparisonOperator cmp)
		{
			int diff = a.MajorNumber.CompareTo(b.MajorNumber);
			if (diff == 0)
			{
				// A missing minor number counts as 0, so 2 equals 2.0 here and 2 is less than 2.3.
				diff = (a.MinorNumber ?? 0).CompareTo(b.MinorNumber ?? 0);
			}
			return Holds(diff, cmp);
		}

		/// <summary>
		/// As Compare, but compares the major numbers alone when either side has no minor number.
		/// </summary>
		public static bool LooseCompare(IMajMinBuildInfo a, IMajMinBuildInfo b, ComparisonOperator cmp)
		{
			if (!a.MinorNumber.HasValue || !b.MinorNumber.HasValue)
			{
				// When either side has no minor number, 2 and 2.3 compare as equal.
				return Holds(a.MajorNumber.CompareTo(b.MajorNumber), cmp);
			}
			return Compare(a, b, cmp);
		}

		public bool Compare(IMajMinBuildInfo other, ComparisonOperator cmp)
		{
			return Compare(this, other, cmp);
		}

		public bool LooseCompare(IMajMinBuildInfo other, ComparisonOperator cmp)
		{
			return LooseCompare(this, other, cmp);
		}

		private static bool Holds(int diff, ComparisonOperator cmp)
		{
			switch (cmp)
			{
				case ComparisonOperator.EqualTo:
					return diff == 0;
				case ComparisonOperator.NotEqualTo:
					return diff != 0;
				case ComparisonOperator.LessThan:
					return diff < 0;
				case ComparisonOperator.GreaterThan:
					return diff > 0;
				case ComparisonOperator.LessThanOrEqualTo:
					return diff <= 0;
				case ComparisonOperator.GreaterThanOrEqualTo:
					return diff >= 0;
				default:
					// An operator outside the six listed makes every comparison false.
					return false;
			}
		}

		public override bool Equals(object obj)
		{
			IMajMinBuildInfo other = obj as IMajMinBuildInfo;
			// Unlike Compare, this treats a missing minor number as different from 0, so 2 and 2.0
			// are not equal.
			return other != null && other.MajorNumber == MajorNumber && other.MinorNumber == MinorNumber;
		}

		public override int GetHashCode()
		{
			// The multiply binds before the XOR, so 2.5 gives 794 ^ 5 = 799. A missing minor
			// number uses -1, so it hashes apart from 0.
			return MajorNumber * 397 ^ (MinorNumber ?? -1);
		}

		public override string ToString()
		{
			return MinorNumber.HasValue
				? MajorNumber.ToString(CultureInfo.InvariantCulture) + "." + MinorNumber.Value.ToString(CultureInfo.InvariantCulture)
				: MajorNumber.ToString(CultureInfo.InvariantCulture);
		}
	}
}
