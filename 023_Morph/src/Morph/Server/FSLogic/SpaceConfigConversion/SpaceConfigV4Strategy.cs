using System;
using System.Threading.Tasks;
using Ply;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.SpaceConfigConversion
{
    /// <summary>
    /// Converts a 4.* config to the newest config 
    /// </summary>
    public class SpaceConfigV4Strategy : SpaceConversionStrategyBase
    {
        /// <summary>
        /// Applies conversions to a v4 config 
        /// </summary>
        public override Task ConvertAsync(Converters.SpaceConversationContext context) {
            // Running the flow through Ply starts the conversion synchronously until its first
            // pending await.
            FSharpFunc<Unit, Ply<Unit>> flow = new AsyncInterop.SpaceConfigV4ConvertFlow(context);
            var x = TplPrimitives.run<Unit>(flow);
            // Only successful synchronous completion takes the shortcut; faulted or pending
            // results go through AsTask so their exceptions reach the caller.
            return x.IsCompletedSuccessfully ? Task.CompletedTask : x.AsTask();
        }
    }
}
