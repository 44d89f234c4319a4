/*
 * Minimal interfaces that expose a space's name and normalized name, or only a space name.
 */
namespace Morph.Server.FSLogic
{
    public interface IServerSpaceLight
    {
        string Name { get; }

        string NameNormalized { get; }
    }

    public interface IHasSpaceName
    {
        string SpaceName { get; }
    }
}
