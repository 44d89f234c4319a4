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
        /// Uses the reference hash, so pairs equal under Equals can land in different hash buckets.
        /// </summary>
        public int GetHashCode(CallParameterPair obj)
        {
            return obj.GetHashCode();
        }

        #endregion
    }
}
