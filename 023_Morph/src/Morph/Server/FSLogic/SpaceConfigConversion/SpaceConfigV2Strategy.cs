using System;
using System.Threading.Tasks;
using Ply;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.SpaceConfigConversion
{
    /// <summary>
    /// Converts a 2.* config to the newest config 
    /// </summary>
    public class SpaceConfigV2Strategy : SpaceConversionStrategyBase
    {
        /// <summary>
        /// Applies conversions to a v2 config 
        /// </summary>
        public override Task ConvertAsync(Converters.SpaceConversationContext context) {
            // The flow is typed as an F# function from unit to a Ply computation, which is the
            // shape TplPrimitives.run expects.
            FSharpFunc<Unit, Ply<Unit>> flow = new AsyncInterop.SpaceConfigV2ConvertFlow(context);
            var x = TplPrimitives.run<Unit>(flow);
            // A flow that already finished successfully yields the shared completed task instead
            // of converting the ValueTask, so callers always get a plain Task.
            return x.IsCompletedSuccessfully ? Task.CompletedTask : x.AsTask();
        }
    }
}
