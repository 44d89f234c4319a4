using System.Collections.Generic;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Look-ups the SQL generators make in a run's parameters.
    /// </summary>
    public static class ParameterCollectionEvaluatedExtensions
    {
        /// <summary>
        /// The parameter of that name, whose evaluated value a literal is made from; a missing one throws, as no
        /// literal can be written for it.
        /// </summary>
        public static ParameterBase GetEvaluatedByName(this ParameterCollection parameters, string name)
        {
            return parameters.FindByName(name) ?? throw new KeyNotFoundException($"Parameter '{name}' not found.");
        }
    }
}
