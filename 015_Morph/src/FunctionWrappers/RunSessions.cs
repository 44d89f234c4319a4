/*
 * Captures a run-session manager together with one run session, so that the run can be started
 * later through a parameterless call.
 */
namespace FunctionWrappers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    internal static class RunSessions
    {
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class RunSessionRunner
        {
            /// <summary>
            /// Both fields are public and are read only when Execute runs, so reassigning them
            /// beforehand changes which manager and session are used.
            /// </summary>
            public Morph.Engine.RunSession.RunSessionManager @this;
            public Morph.Engine.RunSession.RunSession runSession;

            public RunSessionRunner(Morph.Engine.RunSession.RunSessionManager @this, Morph.Engine.RunSession.RunSession runSession)
            {
                this.@this = @this;
                this.runSession = runSession;
            }

            /// <summary>
            /// Calls the captured manager's Run with the captured session each time it is invoked;
            /// calling it twice calls Run twice, and the result is whatever Run returns.
            /// </summary>
            internal Morph.Engine.RunSession.RunSessionResult Execute()
            {
                return this.@this.Run(this.runSession);
            }
        }
    }
}
