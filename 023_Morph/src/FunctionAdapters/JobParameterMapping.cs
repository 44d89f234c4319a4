/*
 * Maps a bound web-task parameter to a scheduler JobParameter, as a single shared F# function
 * value that F# collection mapping can use.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.WebTasks;

namespace FunctionAdapters
{
    static class JobParameterMapping
    {
        [Serializable]
        internal sealed class JobParameterConverter : FSharpFunc<WebTaskBoundParameter, JobParameter>
        {
            internal static readonly JobParameterConverter ToJobParameter;
            
            [DebuggerNonUserCode]
            internal JobParameterConverter()
            {
            }

            public override JobParameter Invoke(WebTaskBoundParameter boundParameter)
            {
                // Name and value are copied across as they are, and the third constructor argument
                // is always the empty string, whatever the bound parameter holds.
                return new JobParameter(boundParameter.parameterName, boundParameter.parameterValue, "");
            }

            static JobParameterConverter()
            {
                ToJobParameter = new JobParameterConverter();
            }
        }
    }
}
