using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class IterationParameterComparer : IEqualityComparer<IterationParameter>
    {
        #region IEqualityComparer<IterationParameter> Members

        /// <summary>
        /// Two nulls compare as not equal; both the name and the value must match.
        /// </summary>
        public bool Equals(IterationParameter x, IterationParameter y)
        {
            return x != null && y != null && x.ParameterName == y.ParameterName && x.Value.Equals(y.Value);
        }

        /// <summary>
        /// Reference hash, so equal items can hash differently in sets or dictionaries.
        /// </summary>
        public int GetHashCode(IterationParameter obj)
        {
            return obj.GetHashCode();
        }

        #endregion
    }
}
