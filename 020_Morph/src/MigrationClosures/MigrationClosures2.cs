/*
 * Function objects for F# code: one pairs a migration strategy with its version, one builds a
 * MigrationLogger for a captured config folder path whenever it is called with unit, and three
 * wrappers pass a curried int -> int -> string -> unit function one argument at a time.
 * CurriedIntAction applies its wrapped function to the first int and wraps the result in
 * BoundIntAction. That applies the second int and wraps the result in BoundStringAction, which
 * passes the string through. Calling the chain with 1, then 2, then "msg" therefore ends in the
 * wrapped function's result for (1, 2, "msg"), and each partial step is a separate object.
 */
#nullable disable
namespace MigrationClosures
{
    internal static class MigrationClosures2
    {
        [System.Serializable]
        internal sealed class VersionedStrategyMapper : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.PostInstall.MigrationStrategyBase, global::System.Tuple<int, global::Morph.PostInstall.MigrationStrategyBase>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal VersionedStrategyMapper()
            {
            }

            public override global::System.Tuple<int, global::Morph.PostInstall.MigrationStrategyBase> Invoke(global::Morph.PostInstall.MigrationStrategyBase x)
            {
                // The version is read from the strategy and placed first, with the same strategy
                // instance second. A null argument throws NullReferenceException when the field is
                // read.
                return new global::System.Tuple<int, global::Morph.PostInstall.MigrationStrategyBase>(x.version, x);
            }

            /// <summary>
            /// A single shared instance is enough because the mapper holds no state.
            /// </summary>
            internal static readonly VersionedStrategyMapper Instance = new VersionedStrategyMapper();
        }

        [System.Serializable]
        internal sealed class MigrationLoggerFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Morph.PostInstall.MigrationLogger>
        {
            /// <summary>
            /// The captured path is reused for every logger this factory creates. It is public, so
            /// it can be changed between calls.
            /// </summary>
            public string configFolderPath;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal MigrationLoggerFactory(string configFolderPath)
            {
                this.configFolderPath = configFolderPath;
            }

            public override global::Morph.PostInstall.MigrationLogger Invoke(global::Microsoft.FSharp.Core.Unit unit)
            {
                // Each call constructs a new MigrationLogger, so two invocations give two separate
                // loggers for the same path.
                return new global::Morph.PostInstall.MigrationLogger(this.configFolderPath);
            }
        }

        [System.Serializable]
        internal sealed class BoundStringAction : global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> innerAction;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BoundStringAction(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> innerAction)
            {
                this.innerAction = innerAction;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(string message)
            {
                // This is the last stage of the chain: the string goes to the fully bound
                // function, and its unit result is returned.
                return this.innerAction.Invoke(message);
            }
        }

        [System.Serializable]
        internal sealed class BoundIntAction : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> innerCurried;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BoundIntAction(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> innerCurried)
            {
                this.innerCurried = innerCurried;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> Invoke(int value)
            {
                // Applying the second int leaves a function that still awaits the string.
                global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> logger = this.innerCurried.Invoke(value);
                // Each call allocates a new wrapper around that function, so nothing is shared
                // between calls with different ints.
                return new BoundStringAction(logger);
            }
        }

        [System.Serializable]
        internal sealed class CurriedIntAction : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>> outerCurried;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CurriedIntAction(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>> outerCurried)
            {
                this.outerCurried = outerCurried;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> Invoke(int value)
            {
                // Applying the first int gives a function that still awaits the second int and the
                // string. BoundIntAction holds it until the next argument arrives.
                global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> innerCurried = this.outerCurried.Invoke(value);
                return new BoundIntAction(innerCurried);
            }
        }
    }
}
