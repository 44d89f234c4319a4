/*
 * Supplies lock thresholds, and whether each lock applies, as separate generic user and admin
 * pairs, which are read on every wrong password attempt.
 */
namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface ILockThresholdsProvider
    {
        int GenericUserLockThreshold();
        bool IsGenericUserLockApplicable();

        int AdminLockThreshold();
        bool IsAdminLockApplicable();
    }
}
