using System.Collections.Generic;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Compares two parameters as ParameterBase.Equals does (kind, name, value, label, note, validation rules; with
    /// compareResults also the evaluated results).
    /// </summary>
    public class ParameterComparer : IEqualityComparer<ParameterBase>
    {
        private readonly bool compareResults;

        public ParameterComparer(bool compareResults)
        {
            this.compareResults = compareResults;
        }

        public bool Equals(ParameterBase x, ParameterBase y)
        {
            return x != null && x.Equals(y, compareResults);
        }

        public int GetHashCode(ParameterBase obj)
        {
            return obj?.Name?.GetHashCode() ?? 0;
        }
    }
}
