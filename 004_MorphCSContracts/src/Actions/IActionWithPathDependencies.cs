/*
 * Contract for actions that list, as PathInfo entries, the paths they depend on for a given set of
 * parameters.
 */
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
    public interface IActionWithPathDependencies
    {
        PathInfo[] CollectPathDependencies(ParameterCollection parameters);
    }
}
