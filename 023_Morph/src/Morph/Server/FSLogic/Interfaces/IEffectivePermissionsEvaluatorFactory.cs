/*
 * Declares a factory that creates IEffectivePermissionsEvaluator instances on demand.
 */
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

public interface IEffectivePermissionsEvaluatorFactory
{
    IEffectivePermissionsEvaluator Create();
}
