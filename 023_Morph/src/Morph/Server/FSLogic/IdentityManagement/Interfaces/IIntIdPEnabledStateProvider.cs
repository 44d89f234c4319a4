/*
 * Reports through IsEnabled, on each call, whether the IntIdP state is enabled.
 */
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IIntIdPEnabledStateProvider
    {
        bool IsEnabled();
    }
}
