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
			// Hashes the whole object, not Name and Value, so equal parameters can land in
			// different hash buckets.
			return obj.GetHashCode();
		}
		#endregion
	}

}
