/*
 * Wraps F# string functions in closure objects that can be passed as FSharpFunc values, and
 * records whether a stored hash value has changed. CurriedStringFunction applies the first string
 * argument to its outer function and hands the resulting one-argument function to
 * BoundStringFunction, which forwards each later call. HashChangeNotifier holds a hash value and a
 * mutable flag cell shared with its creator, and each Invoke overwrites that cell.
 */
namespace Closures
{
    internal static class ClosureFactories
    {
        [System.Serializable]
        internal sealed class BoundStringFunction : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> InnerFunction;

            [System.Diagnostics.DebuggerNonUserCode]
            internal BoundStringFunction(Microsoft.FSharp.Core.FSharpFunc<string, string> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            public override string Invoke(string input)
            {
                // The input is passed through unchanged, so the result is exactly what
                // InnerFunction returns for it.
                return InnerFunction.Invoke(input);
            }
        }
        [System.Serializable]
        internal sealed class CurriedStringFunction : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> OuterFunction;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedStringFunction(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> outerFunction)
            {
                this.OuterFunction = outerFunction;
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string input)
            {
                // Applying only the first argument gives a partially applied function, and each
                // call wraps it in a new BoundStringFunction, even for the same input.
                Microsoft.FSharp.Core.FSharpFunc<string, string> inner = OuterFunction.Invoke(input);
                return new BoundStringFunction(inner);
            }
        }
        [System.Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class HashChangeNotifier
        {
            public int hashcode;

            /// <summary>
            /// The cell is held by reference, so writes in Invoke are visible to whoever passed it
            /// in.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<bool> _shouldNotify;

            public HashChangeNotifier(int hashcode, Microsoft.FSharp.Core.FSharpRef<bool> _shouldNotify)
            {
                this.hashcode = hashcode;
                this._shouldNotify = _shouldNotify;
            }

            internal int Invoke(string key, int existingValue)
            {
                // With hashcode 42, an existingValue of 42 sets the flag false and 7 sets it true;
                // either way 42 is returned.
                _shouldNotify.contents = !(existingValue == hashcode);
                return hashcode;
            }
        }
    }
}
