using System;
using System.Collections.Generic;
using System.Linq;
using PTLite.jsonInterops.Interlinearizer;

namespace SharedNonPortable
{
	/// <summary>
	/// Compares a cluster based on lexeme Id and range and the lengths of those collections
	/// </summary>
	public class ClusterComparer : IEqualityComparer<Cluster>
	{
		/// <summary>
		/// Clusters are equal if their ranges are equal and those of all the lexeme IDs are equal
		/// </summary>
		public bool Equals(Cluster x, Cluster y)
		{
			//Check whether the compared objects reference the same data.
			if (ReferenceEquals(x, y)) return true;

			//Check whether any of the compared objects is null.
			if (x is null || y is null)
				return false;

			//Check whether the clusters' properties are equal.
			if (x.range?.index != y.range?.index) return false;
			if (x.range?.length != y.range?.length) return false;
			// Equal counts keep the index loop in bounds for both arrays.
			if (x.lexemes.Count() != y.lexemes.Count()) return false;

			// Lexemes are compared by position, so the same lexemes in another order make the
			// clusters unequal.
			var firstClusterLexemes = x.lexemes.ToArray();
			var secondClusterLexemes = y.lexemes.ToArray();

			for (int i = 0; i < firstClusterLexemes.Length; i++)
			{
				if (firstClusterLexemes[i].id != secondClusterLexemes[i].id)
					return false;

				if (firstClusterLexemes[i]?.gloss != secondClusterLexemes[i]?.gloss)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the hashcode which is a XOR of the number of Ids and the start and length of the range
		/// </summary>
		public int GetHashCode(Cluster obj)
		{
			if (obj is null)
				return 0;
			// Uses only values Equals also checks, so equal clusters always hash alike; ids and
			// glosses are left out, so clusters differing only there collide.
			return obj.lexemes.Count().GetHashCode() ^ (obj.range?.index ?? 0).GetHashCode() ^ (obj.range?.length ?? 0).GetHashCode();
		}
	}
}
