/*
 * Declares a factory that creates IEffectiveUserPermissionsComposer instances on demand.
 */
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

public interface IEffectiveUserPermissionsComposerFactory
{
    IEffectiveUserPermissionsComposer CreateComposer();
}
