using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using Morph.Scheduler;

namespace JobDeduplication
{
        /// <summary>
        ///     Contains function objects used to build lists of job parameters without duplicate
        ///     names and to copy job parameters.
        /// </summary>
        internal static class JobParameterDeduplication
        {
                /// <summary>
                ///     Adds a job parameter to the list unless a parameter with the same name is already in it.
                /// </summary>
                [Serializable]
                internal sealed class AddUniqueJobParameter : FSharpFunc<JobParameter, Unit>
                {
                        public List<JobParameter> jobParameters;

                        [System.Diagnostics.DebuggerNonUserCode]
                        internal AddUniqueJobParameter(List<JobParameter> jobParameters)
                        {
                                // The caller's list is stored, not copied; Invoke mutates that
                                // same list, so the caller sees every added parameter.
                                this.jobParameters = jobParameters;
                        }

                        public override Unit Invoke(JobParameter parameter)
                        {
                                // Linear scan of the whole list on every call, so adding n
                                // parameters costs O(n²) comparisons; the first parameter with a
                                // given name wins and later ones are dropped.
                                if (!SeqModule.Exists<JobParameter>(new NameMatcher(parameter), jobParameters))
                                {
                                        jobParameters.Add(parameter);
                                }
                                // Unit is represented as null in compiled F#, so returning null
                                // here is the F# unit value.
                                return null;
                        }
                }

                /// <summary>
                ///     Tells whether a job parameter has the same name as the reference parameter.
                /// </summary>
                [Serializable]
                internal sealed class NameMatcher : FSharpFunc<JobParameter, bool>
                {
                        public JobParameter Reference;

                        [System.Diagnostics.DebuggerNonUserCode]
                        internal NameMatcher(JobParameter reference)
                        {
                                Reference = reference;
                        }

                        public override bool Invoke(JobParameter parameter)
                        {
                                // string.Equals is ordinal and case-sensitive, and two null names
                                // count as equal, so only one parameter with a null name is ever
                                // kept.
                                return string.Equals(Reference._name, parameter._name);
                        }
                }

                /// <summary>
                ///     Creates a copy of a job parameter.
                /// </summary>
                [Serializable]
                internal sealed class JobParameterCopier : FSharpFunc<JobParameter, JobParameter>
                {
                        /// <summary>
                        /// The copier holds no state, so one shared instance serves every call.
                        /// </summary>
                        internal static readonly JobParameterCopier Instance = new JobParameterCopier();

                        [System.Diagnostics.DebuggerNonUserCode]
                        internal JobParameterCopier()
                        {
                        }

                        public override JobParameter Invoke(JobParameter parameter)
                        {
                                // A new JobParameter is built from the same three field values, so
                                // references held in those fields are shared with the source
                                // parameter.
                                return new JobParameter(parameter._name, parameter._value, parameter._description);
                        }
                }
        }
}
