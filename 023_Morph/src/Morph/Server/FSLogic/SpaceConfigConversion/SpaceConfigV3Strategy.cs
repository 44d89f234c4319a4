using System;
using System.Threading.Tasks;
using Ply;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using Microsoft.FSharp.Core;
namespace Morph.Server.FSLogic.SpaceConfigConversion
{
    /// <summary>
    /// Converts a 3.* configuration to the up-to-date config version
    /// </summary>
    public class SpaceConfigV3Strategy : SpaceConversionStrategyBase
    {
        /// <summary>
        /// Applies conversions to a 3.* config
        /// </summary>
        public override Task ConvertAsync(Converters.SpaceConversationContext context) {
            // The flow is typed as an F# function from unit to a Ply computation, which is the
            // shape TplPrimitives.run expects.
            FSharpFunc<Unit, Ply<Unit>> flow = new AsyncInterop.SpaceConfigV3ConvertFlow(context);
            var x = TplPrimitives.run<Unit>(flow);
            // A ValueTask must be consumed once, so it is either replaced by the completed task or
            // converted with AsTask before returning.
            return x.IsCompletedSuccessfully ? Task.CompletedTask : x.AsTask();
        }
    }
}
