using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class CallParameterPairComparer : IEqualityComparer<CallParameterPair>
    {
        #region IEqualityComparer<CallParameterPair> Members

        /// <summary>
        /// Two nulls compare as not equal; text values are compared with TypifiedText.Equals.
        /// </summary>
        public bool Equals(CallParameterPair x, CallParameterPair y)
        {
            return x != null && y != null && x.ParameterName == y.ParameterName && x.TypifiedText.Equals(y.TypifiedText);
        }

        /// <summary>
        /// Hashes on the parameter name, so pairs equal under Equals land in the same hash bucket.
        /// </summary>
        public int GetHashCode(CallParameterPair obj)
        {
            return obj.ParameterName == null ? 0 : obj.ParameterName.GetHashCode();
        }

        #endregion
    }
}
