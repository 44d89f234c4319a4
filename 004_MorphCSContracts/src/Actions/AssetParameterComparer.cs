using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    ///  Comparer used to compare asset parameters
    /// </summary>
    public class AssetParameterComparer : IEqualityComparer<AssetParameter>
    {
        /// <summary>
        /// Default public constructor
        /// </summary>
        public AssetParameterComparer()
        {
        }

        /// <summary>
        /// Compares two Asset parameters
        /// </summary>
        /// <param name="x">First Asset parameter</param>
        /// <param name="y">Second Asset parameter</param>
        /// <returns>True if the parameters are equal, false otherwise</returns>
        public bool Equals(AssetParameter x, AssetParameter y)
        {
            // Two nulls count as equal, and Label and Note are ignored in the comparison.
            return ReferenceEquals(x, y) || (x != null && y != null && x.Name == y.Name && x.Type == y.Type && x.Value == y.Value);
        }

        /// <summary>
        /// Gets the hashcode of an Asset parameter
        /// </summary>
        /// <param name="obj">AssetParameter</param>
        /// <returns>Integer containing the hashcode value</returns>
        public int GetHashCode(AssetParameter obj)
        {
            // Hashes the same three fields Equals compares, so equal items hash alike; a null obj
            // throws.
            return HashCode.Combine(obj.Name, obj.Type, obj.Value);
        }
    }
}
