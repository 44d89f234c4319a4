using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Parameters;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// The parameters a query (of a database query catalog item) carries, as the server shows a project's parameters
/// (MorphProjectAgentProvider): those the filter names (all without one), the calculated ones only when asked for.
/// </summary>
public static class MorphParameterConverter
{
    public static IEnumerable<MorphParameter> ExtractMorphParameters(ParameterCollection parameters, ParameterFilter parameterFilter = null, bool includeCalculated = false) =>
        parameters
            .Where(p => includeCalculated || !p.IsCalculated)
            .Where(p => parameterFilter is not ParameterFilter.Specific specific || specific.Item.Contains(p.Name))
            .Select(MorphProjectAgentProvider.ToMorphParameter);
}
