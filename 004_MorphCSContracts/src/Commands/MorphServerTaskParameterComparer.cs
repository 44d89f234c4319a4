using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
	/// <summary>
	/// Equality comparer for MorphServerTaskParameter.
	/// </summary>
	public class MorphServerTaskParameterComparer : IEqualityComparer<MorphServerTaskParameter>
	{
		#region constructor

		public MorphServerTaskParameterComparer()
		{ }

		#endregion

		#region methods

		/// <summary>
		/// Implementation of Equals method
		/// </summary>
		public bool Equals(MorphServerTaskParameter x, MorphServerTaskParameter y)
		{
			// Value.Equals throws when x.Value is null; two parameters whose values are both null
			// never compare equal.
			return x != null && y != null && x.Name == y.Name && x.Value.Equals(y.Value);
		}

		/// <summary>
		/// Implementation of GetHashCode
		/// </summary>
		public int GetHashCode(MorphServerTaskParameter obj)
		{
			// Hashes Name and Value, so equal parameters land in the same hash bucket.
			int nameHash = obj.Name == null ? 0 : obj.Name.GetHashCode();
			int valueHash = obj.Value == null ? 0 : obj.Value.GetHashCode();
			return unchecked(nameHash * 397 ^ valueHash);
		}
		#endregion
	}

}
