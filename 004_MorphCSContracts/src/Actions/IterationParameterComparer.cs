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
        /// Hash built from the name and the value, so equal items hash alike in sets or dictionaries.
        /// </summary>
        public int GetHashCode(IterationParameter obj)
        {
            object name = obj.ParameterName;
            object value = obj.Value;
            return ((name == null ? 0 : name.GetHashCode()) * 31) ^ (value == null ? 0 : value.GetHashCode());
        }

        #endregion
    }
}
