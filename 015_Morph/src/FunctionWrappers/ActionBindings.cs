/*
 * Pairs an evaluation context with one action, so that a later call with a text string passes that
 * action and the text to the context's btt function.
 */
namespace FunctionWrappers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;

    internal static class ActionBindings
    {
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class ActionBinding
        {
            /// <summary>
            /// Both fields are public and are read on each ApplyText call rather than at
            /// construction, so reassigning them changes later calls.
            /// </summary>
            public Morph.Engine.EvaluationContext @this;
            public Morph.CSContracts.Actions.ActionBase action;

            public ActionBinding(Morph.Engine.EvaluationContext @this, Morph.CSContracts.Actions.ActionBase action)
            {
                this.@this = @this;
                this.action = action;
            }

            internal void ApplyText(string text)
            {
                // InvokeFast passes both arguments in one step when btt supports that, and
                // otherwise applies them one at a time; the Unit result is discarded.
                Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Actions.ActionBase, string>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.@this.btt, action, text);
            }
        }
    }
}
