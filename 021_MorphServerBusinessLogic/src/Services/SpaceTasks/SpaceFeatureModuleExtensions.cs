using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks;

internal static class SpaceFeatureModuleExtensions
{
    /// <summary>The name of the space the module belongs to; the orchestrators key modules by it.</summary>
    internal static string GetName(this IHasSpaceName module) => module.SpaceName;
}
