/*
 * Treats ranges as equal by index and length alone, so hashed collections count same-position
 * ranges as duplicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PTLite.jsonInterops.Interlinearizer;
using Range = PTLite.jsonInterops.Interlinearizer.Range;

namespace SharedNonPortable
{
	internal class RangeExactPositionComparer : IEqualityComparer<Range>
	{
		public bool Equals(Range x, Range y)
		{
			if (x == y)
				return true;

			if (x == null || y == null)
				return false;

			if (x.index != y.index)
				return false;

			if (x.length != y.length)
				return false;

			return true;
		}

		public int GetHashCode(Range obj)
		{
			// Uses exactly the fields Equals compares, so equal ranges hash alike.
			return obj.index.GetHashCode() ^ obj.length.GetHashCode();
		}
	}
}
