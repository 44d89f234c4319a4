/*
 * These value-type state machines each run one operation on the dict of a TriggersDataStore and
 * pass the outcome, or any exception, to the method builder held in Data. Each finishes on its
 * first MoveNext, because none has an await point, and MoveNext never reads ResumptionPoint.
 * Add-or-update writes a string under a key and returns a fresh Guid, remove drops a key, lookup
 * wraps a found string or reports no data, and the no-op just completes. The caller must fill the
 * fields and the builder in Data before the machine starts.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using GuidData = IcedTasks.TaskBase.TaskBaseStateMachineData<System.Guid, System.Runtime.CompilerServices.AsyncValueTaskMethodBuilder<System.Guid>>;
using UnitValueData = IcedTasks.TaskBase.TaskBaseStateMachineData<Microsoft.FSharp.Core.Unit, System.Runtime.CompilerServices.AsyncValueTaskMethodBuilder>;
using RecallData = IcedTasks.TaskBase.TaskBaseStateMachineData<Morph.Server.FSLogic.Models.Triggers.DataStoreRecallResult, System.Runtime.CompilerServices.AsyncValueTaskMethodBuilder<Morph.Server.FSLogic.Models.Triggers.DataStoreRecallResult>>;
using UnitTaskData = IcedTasks.TaskBase.TaskBaseStateMachineData<Microsoft.FSharp.Core.Unit, System.Runtime.CompilerServices.AsyncTaskMethodBuilder>;

namespace AuthorizationStateMachines
{
    internal static class TriggerStoreTasks
    {
        internal struct AddOrUpdateHookStateMachine : IAsyncStateMachine, IResumableStateMachine<GuidData>
        {
            /// <summary>
            /// Data holds both the builder and the Result, so the builder is reached only through
            /// this field.
            /// </summary>
            public GuidData Data;
            public int ResumptionPoint;
            public TriggersDataStore @this;
            public CompositeTriggerSourceId triggerHookId;
            public string rawString;

            public void MoveNext()
            {
                try
                {
                    // If the key is absent, rawString is inserted. If it is present, the update
                    // delegate ignores the old value and returns rawString. For example, an
                    // existing "a" with a new "b" leaves "b", so the key always ends up holding
                    // rawString.
                    @this.dict.AddOrUpdate(triggerHookId, rawString, new Func<CompositeTriggerSourceId, string, string>(new RawStringClosure(rawString).Invoke));
                    // A new Guid is made on every call and has no link to the stored text, so two
                    // writes of the same string return different Guids.
                    Data.Result = Guid.NewGuid();
                    Data.MethodBuilder.SetResult(Data.Result);
                }
                catch (Exception ex)
                {
                    // An exception from the dict call faults the returned task instead of escaping
                    // MoveNext.
                    Data.MethodBuilder.SetException(ex);
                }
            }

            public void SetStateMachine(IAsyncStateMachine state)
            {
                // This forwards the boxed copy of the machine to the builder so that later resumes
                // reach the same instance.
                Data.MethodBuilder.SetStateMachine(state);
            }

            int IResumableStateMachine<GuidData>.ResumptionPoint => ResumptionPoint;

            /// <summary>
            /// Because the machine is a struct, the getter returns a copy, so changes to Data only
            /// stick when they are written back through the setter.
            /// </summary>
            GuidData IResumableStateMachine<GuidData>.Data
            {
                get => Data;
                set => Data = value;
            }
        }

        [Serializable]
        internal sealed class RawStringClosure
        {
            public string rawString;

            public RawStringClosure(string rawString)
            {
                this.rawString = rawString;
            }

            /// <summary>
            /// The key and the existing value are ignored, so the update always replaces the stored
            /// value.
            /// </summary>
            internal string Invoke(CompositeTriggerSourceId key, string existing)
            {
                return rawString;
            }
        }

        internal struct RemoveHookStateMachine : IAsyncStateMachine, IResumableStateMachine<UnitValueData>
        {
            public UnitValueData Data;
            public int ResumptionPoint;
            public TriggersDataStore @this;
            public CompositeTriggerSourceId triggerHookId;

            public void MoveNext()
            {
                try
                {
                    // The removed value and the success flag are discarded, so removing a missing
                    // key completes the same way as removing a present one.
                    @this.dict.TryRemove(triggerHookId, out string _);
                    Data.MethodBuilder.SetResult();
                }
                catch (Exception ex)
                {
                    Data.MethodBuilder.SetException(ex);
                }
            }

            public void SetStateMachine(IAsyncStateMachine state)
            {
                Data.MethodBuilder.SetStateMachine(state);
            }

            int IResumableStateMachine<UnitValueData>.ResumptionPoint => ResumptionPoint;

            UnitValueData IResumableStateMachine<UnitValueData>.Data
            {
                get => Data;
                set => Data = value;
            }
        }

        internal struct LookupHookStateMachine : IAsyncStateMachine, IResumableStateMachine<RecallData>
        {
            public RecallData Data;
            public int ResumptionPoint;
            public TriggersDataStore @this;
            public CompositeTriggerSourceId triggerHookId;

            public void MoveNext()
            {
                try
                {
                    DataStoreRecallResult result;
                    if (@this.dict.TryGetValue(triggerHookId, out string value))
                    {
                        // A found entry is paired with Guid.Empty, not with the Guid that
                        // add-or-update returned when it wrote the entry.
                        result = DataStoreRecallResult.NewData(value, Guid.Empty);
                    }
                    else
                    {
                        // A missing key is reported as NoData rather than as an exception.
                        result = DataStoreRecallResult.NoData;
                    }
                    Data.Result = result;
                    Data.MethodBuilder.SetResult(Data.Result);
                }
                catch (Exception ex)
                {
                    Data.MethodBuilder.SetException(ex);
                }
            }

            public void SetStateMachine(IAsyncStateMachine state)
            {
                Data.MethodBuilder.SetStateMachine(state);
            }

            int IResumableStateMachine<RecallData>.ResumptionPoint => ResumptionPoint;

            RecallData IResumableStateMachine<RecallData>.Data
            {
                get => Data;
                set => Data = value;
            }
        }

        /// <summary>
        /// Unlike the other machines, this one uses AsyncTaskMethodBuilder, so it yields a Task
        /// rather than a ValueTask. It carries no store or key.
        /// </summary>
        internal struct NoOpStateMachine : IAsyncStateMachine, IResumableStateMachine<UnitTaskData>
        {
            public UnitTaskData Data;
            public int ResumptionPoint;

            public void MoveNext()
            {
                try
                {
                    // This completes with no work done, and only a failure inside the builder
                    // itself reaches the catch.
                    Data.MethodBuilder.SetResult();
                }
                catch (Exception ex)
                {
                    Data.MethodBuilder.SetException(ex);
                }
            }

            public void SetStateMachine(IAsyncStateMachine state)
            {
                Data.MethodBuilder.SetStateMachine(state);
            }

            int IResumableStateMachine<UnitTaskData>.ResumptionPoint => ResumptionPoint;

            UnitTaskData IResumableStateMachine<UnitTaskData>.Data
            {
                get => Data;
                set => Data = value;
            }
        }
    }
}
