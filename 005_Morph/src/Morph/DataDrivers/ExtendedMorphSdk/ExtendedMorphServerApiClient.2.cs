/*
 * Wraps server API calls as asynchronous operations whose outcome is an F# Result value rather
 * than a thrown exception. Each nested operation class holds the arguments of one call and exposes
 * a method that builds a struct state machine, points the machine back at that instance, starts it
 * through an AsyncTaskMethodBuilder and returns the builder's Task at once. The machines keep a
 * TaskAwaiter for the server's ApiResult so they can suspend on it and later resume.
 * WithoutSessionStateMachine<T0> runs a delegate through the client's WrappedNoSession helper and
 * turns every exception except cancellation into an Error result. Across the machines, state -1
 * means running, 0 waiting and -2 finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Boards.Issues;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Dto;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
    {
        private sealed partial class ListMutableStatesOperation
        {
            /// <summary>
            /// Starts the listing and returns a task whose Ok value pairs a list of key/state
            /// tuples with a bool, and whose Error value carries an exception. Only the owner and
            /// the session are copied onto the machine here.
            /// </summary>
            [AsyncStateMachine(typeof(ListMutableStatesStateMachine))]
            internal Task<FSharpResult<ValueTuple<List<Tuple<MutableStateCompositeKey, MutableState>>, bool>, Exception>> ListMutableStates(ApiSession session, CancellationToken cancellationToken)
            {
                // The machine is a struct created with default, so every field is zeroed until it
                // is set below.
                ListMutableStatesStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                // The builder is created before Start because it owns the Task that the caller
                // receives.
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<ValueTuple<List<Tuple<MutableStateCompositeKey, MutableState>>, bool>, Exception>>.Create();
                // -1 means the machine has not yet reached an await; WithoutSessionStateMachine
                // shows 0 used while suspended and -2 once finished.
                stateMachine.state = -1;
                // Start runs the machine on the calling thread until it reaches an await that has
                // not finished, or until it completes.
                stateMachine.builder.Start(ref stateMachine);
                // The Task is returned at once. If the machine suspended, the builder completes
                // the Task later, when the machine resumes and finishes.
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct ListMutableStatesStateMachine : IAsyncStateMachine
            {
                /// <summary>
                /// Step marker read at the start of each step: -1 running, 0 suspended on the
                /// awaiter, -2 finished.
                /// </summary>
                public int state;

                /// <summary>
                /// Produces and completes the Task returned by ListMutableStates; the Ok or Error
                /// value ends up there.
                /// </summary>
                public AsyncTaskMethodBuilder<FSharpResult<ValueTuple<List<Tuple<MutableStateCompositeKey, MutableState>>, bool>, Exception>> builder;

                /// <summary>
                /// Back-reference to the operation instance; the machine reaches that instance's
                /// data through this field.
                /// </summary>
                public ListMutableStatesOperation owner;

                /// <summary>
                /// Session copied in by ListMutableStates for the server call.
                /// </summary>
                public ApiSession session;

                /// <summary>
                /// Keeps the pending ApiResult&lt;MutableStateKeyListDto&gt; awaiter across a
                /// suspension, so the resumed step can read its result.
                /// </summary>
                private TaskAwaiter<ApiResult<MutableStateKeyListDto>> awaiter;

                /// <summary>
                /// Hidden from the debugger so stepping skips this plumbing.
                /// </summary>
                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    // Hands the heap copy of the machine to the builder, so later resumptions act
                    // on that copy and not on the stack original.
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a key, a path and a label for a call whose server reply is an
        /// ApiResult&lt;NoContentResult&gt;; the outcome is reduced to FSharpResult&lt;bool,
        /// Exception&gt;.
        /// </summary>
        private sealed class NoContentOperation
        {
            /// <summary>
            /// Client the request goes through; the machine reaches it through owner.
            /// </summary>
            public ExtendedMorphServerApiClient client;

            /// <summary>
            /// Key value stored on the operation for the machine to read through owner.
            /// </summary>
            public string key;

            /// <summary>
            /// Path value kept alongside key and label.
            /// </summary>
            public string path;

            /// <summary>
            /// Label value kept with the other request arguments.
            /// </summary>
            public string label;

            /// <summary>
            /// Unlike ListMutableStates, this copies the caller's cancellation token onto the
            /// machine as well as the session.
            /// </summary>
            [AsyncStateMachine(typeof(NoContentStateMachine))]
            internal Task<FSharpResult<bool, Exception>> SendNoContentRequest(ApiSession session, CancellationToken cancellationToken)
            {
                // Zeroed struct; owner, session and token are filled in before Start.
                NoContentStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<bool, Exception>>.Create();
                // -1 before Start means the first step takes the path that issues the call.
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                // The caller gets the Task at once, even while the no-content request is still
                // pending.
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct NoContentStateMachine : IAsyncStateMachine
            {
                /// <summary>
                /// Step marker for this machine, using the same -1, 0 and -2 values as the other
                /// machines.
                /// </summary>
                public int state;

                /// <summary>
                /// Builder whose Task yields Ok with a bool or Error with an exception.
                /// </summary>
                public AsyncTaskMethodBuilder<FSharpResult<bool, Exception>> builder;

                /// <summary>
                /// Route to the key, path, label and client held on the operation.
                /// </summary>
                public NoContentOperation owner;

                public ApiSession session;

                /// <summary>
                /// Token taken from SendNoContentRequest for the awaited call.
                /// </summary>
                public CancellationToken token;

                /// <summary>
                /// Awaiter over ApiResult&lt;NoContentResult&gt;, kept across a suspension.
                /// </summary>
                private TaskAwaiter<ApiResult<NoContentResult>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    // Lets the builder keep the boxed machine it resumes.
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a client and a name for fetching the shared connectors list; the server replies
        /// with a DTO, while the caller receives a SharedConnectorsGetListResponse inside an F#
        /// Result.
        /// </summary>
        private sealed class SharedConnectorsListOperation
        {
            public ExtendedMorphServerApiClient client;

            /// <summary>
            /// Name argument read by the machine through owner.
            /// </summary>
            public string name;

            /// <summary>
            /// Copies both the session and the cancellation token onto the machine before starting
            /// it.
            /// </summary>
            [AsyncStateMachine(typeof(SharedConnectorsListStateMachine))]
            internal Task<FSharpResult<SharedConnectorsGetListResponse, Exception>> GetSharedConnectorsList(ApiSession session, CancellationToken cancellationToken)
            {
                // Fields start zeroed; the assignments below fill in everything the first step
                // reads.
                SharedConnectorsListStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<SharedConnectorsGetListResponse, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                // Returned straight away; it completes when the machine reaches its final step.
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct SharedConnectorsListStateMachine : IAsyncStateMachine
            {
                /// <summary>
                /// Step marker: -1 running, 0 suspended on the awaiter, -2 finished.
                /// </summary>
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<SharedConnectorsGetListResponse, Exception>> builder;

                /// <summary>
                /// Back-reference used to read client and name.
                /// </summary>
                public SharedConnectorsListOperation owner;

                public ApiSession session;

                public CancellationToken token;

                /// <summary>
                /// The awaited type is SharedConnectorsGetListResponseDto, not the response type in
                /// the Result, so the awaited value is not what the caller receives.
                /// </summary>
                private TaskAwaiter<ApiResult<SharedConnectorsGetListResponseDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    // Gives the builder the boxed instance it resumes.
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Generic machine for operations that take no ApiSession. It passes the delegate, the
        /// token and the operation type to WrappedNoSession and completes with that call's Result,
        /// with T0 as the success type. Auto layout lets the runtime order the struct's fields.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct WithoutSessionStateMachine<T0> : IAsyncStateMachine
        {
            /// <summary>
            /// -1 before or during a step, 0 while waiting on awaiter, -2 after SetResult or
            /// SetException.
            /// </summary>
            public int state;

            /// <summary>
            /// Produces the Task that carries the final FSharpResult&lt;T0, Exception&gt;.
            /// </summary>
            public AsyncTaskMethodBuilder<FSharpResult<T0, Exception>> builder;

            /// <summary>
            /// Client whose WrappedNoSession runs the operation.
            /// </summary>
            public ExtendedMorphServerApiClient client;

            /// <summary>
            /// Work to run; it receives the token and returns a task of an F# Result.
            /// </summary>
            public Func<CancellationToken, Task<FSharpResult<T0, Exception>>> operation;

            /// <summary>
            /// Passed unchanged to WrappedNoSession together with the operation.
            /// </summary>
            public CancellationToken token;

            /// <summary>
            /// Operation type, also handed to WrappedNoSession.
            /// </summary>
            public OperationType operationType;

            /// <summary>
            /// Keeps the wrapped call's awaiter between the suspending step and the resuming step.
            /// </summary>
            private TaskAwaiter<FSharpResult<T0, Exception>> awaiter;

            /// <summary>
            /// Each call runs one step. On the first step (state -1) it calls WrappedNoSession; if
            /// that task is already complete it goes straight on to build the result, otherwise it
            /// records state 0, saves the awaiter and returns. When the task completes, the builder
            /// calls MoveNext again; that call takes the else branch and reads the saved awaiter.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                // The state is copied to a local so the branch below tests the value this step
                // started with.
                int num = state;
                FSharpResult<T0, Exception> result;
                TaskAwaiter<FSharpResult<T0, Exception>> taskAwaiter;
                try
                {
                    // Any state other than 0 means nothing is pending yet, so the call has to be
                    // issued now.
                    if (num != 0)
                    {
                        // GetAwaiter is taken at once, so a task that has already finished can be
                        // handled in the same step.
                        taskAwaiter = client.WrappedNoSession<FSharpResult<T0, Exception>>(operation, token, operationType).GetAwaiter();
                        // A completed task skips the suspension, so no callback is scheduled and
                        // the result is read in this step.
                        if (!taskAwaiter.IsCompleted)
                        {
                            // State and awaiter must be saved before AwaitUnsafeOnCompleted: the
                            // builder may box a copy of this struct, and that resumed copy must
                            // see state 0 and the awaiter.
                            int pending = 0;
                            num = pending;
                            state = pending;
                            awaiter = taskAwaiter;
                            // Schedules MoveNext to run again when the task finishes; the return
                            // below ends this step without a result.
                            builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        // Resuming: the awaiter saved before suspension is the one whose result is
                        // read.
                        taskAwaiter = awaiter;
                        // Clearing the field drops this machine's reference to the finished task.
                        awaiter = default(TaskAwaiter<FSharpResult<T0, Exception>>);
                        // Back to -1 while the step runs to its end.
                        int resumed = -1;
                        num = resumed;
                        state = resumed;
                    }
                    // Passes the awaited Result to OptionExt.Either along with NewOk and NewError
                    // converters. Each converter is created on first use for a given T0 and stored
                    // in the static fields of ResultFuncs<T0>, and later calls reuse the stored
                    // delegates.
                    result = Morph.FSContracts.OptionExt.Either<T0, Exception, FSharpResult<T0, Exception>>(taskAwaiter.GetResult(),
                        ResultFuncs<T0>.ToOkResult ?? (ResultFuncs<T0>.ToOkResult = new Func<T0, FSharpResult<T0, Exception>>(FSharpResult<T0, Exception>.NewOk)), ResultFuncs<T0>.ToErrorResult ?? (ResultFuncs<T0>.ToErrorResult = new Func<Exception, FSharpResult<T0, Exception>>(FSharpResult<T0, Exception>.NewError)));
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // Any other failure, including one that GetResult rethrows from a faulted
                    // task, becomes an Error value, so the caller gets a task that completes
                    // normally.
                    result = FSharpResult<T0, Exception>.NewError(ex);
                }
                catch (Exception exception)
                {
                    // Cancellation is not turned into an Error. SetException receives the
                    // OperationCanceledException, and the builder then ends the returned task as
                    // cancelled.
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                // -2 marks the machine finished; SetResult completes the Task with the Ok or Error
                // value.
                state = -2;
                builder.SetResult(result);
            }

            /// <summary>
            /// Hidden from the debugger; forwards the boxed machine to the builder.
            /// </summary>
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                // Keeps the heap copy that later resumptions act on.
                builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Holds an item name, an existing CatalogItem, a CatalogDirectory and an OnConflict value;
        /// it awaits an ApiResult&lt;CatalogEntityDto&gt; and yields a CatalogItem inside an F#
        /// Result.
        /// </summary>
        private sealed class CatalogItemOperation
        {
            public ExtendedMorphServerApiClient client;

            public string itemName;

            public CatalogItem item;

            public CatalogDirectory directory;

            /// <summary>
            /// Conflict setting stored with the other arguments for the machine to read.
            /// </summary>
            public OnConflict onConflict;

            /// <summary>
            /// Copies the session and the token onto a fresh machine and starts it.
            /// </summary>
            [AsyncStateMachine(typeof(CatalogItemStateMachine))]
            internal Task<FSharpResult<CatalogItem, Exception>> GetCatalogItem(ApiSession session, CancellationToken cancellationToken)
            {
                CatalogItemStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<CatalogItem, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct CatalogItemStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<CatalogItem, Exception>> builder;

                public CatalogItemOperation owner;

                public ApiSession session;

                public CancellationToken token;

                /// <summary>
                /// Awaiter over the entity DTO; CatalogItemBaseOperation awaits the same DTO type.
                /// </summary>
                private TaskAwaiter<ApiResult<CatalogEntityDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a key, an item Guid and a variant string; it awaits a CatalogComputedStateDto and
        /// yields a CatalogItemComputedState.
        /// </summary>
        private sealed class CatalogItemComputedStateOperation
        {
            public ExtendedMorphServerApiClient client;

            public string key;

            /// <summary>
            /// Guid of the catalog item.
            /// </summary>
            public Guid itemId;

            /// <summary>
            /// Variant string stored with key and itemId.
            /// </summary>
            public string variant;

            /// <summary>
            /// Starts the machine with the session and the token.
            /// </summary>
            [AsyncStateMachine(typeof(CatalogItemComputedStateStateMachine))]
            internal Task<FSharpResult<CatalogItemComputedState, Exception>> GetCatalogItemComputedState(ApiSession session, CancellationToken cancellationToken)
            {
                CatalogItemComputedStateStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<CatalogItemComputedState, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct CatalogItemComputedStateStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<CatalogItemComputedState, Exception>> builder;

                public CatalogItemComputedStateOperation owner;

                public ApiSession session;

                public CancellationToken token;

                /// <summary>
                /// Pending ApiResult&lt;CatalogComputedStateDto&gt; kept across a suspension.
                /// </summary>
                private TaskAwaiter<ApiResult<CatalogComputedStateDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a change request, a connector key and a cancellation token of its own; it awaits
        /// an ApiResult&lt;NoContentResult&gt; and yields an int inside an F# Result.
        /// </summary>
        private sealed class ChangeWritePasswordOperation
        {
            public SharedConnectorChangeWritePasswordRequest request;

            public ExtendedMorphServerApiClient client;

            public string connectorKey;

            /// <summary>
            /// Token stored on the operation itself; the method below does not copy its
            /// cancellationToken parameter onto the machine.
            /// </summary>
            public CancellationToken token;

            /// <summary>
            /// Only owner and session are placed on the machine, so the machine reads the request,
            /// the key and the token through owner.
            /// </summary>
            [AsyncStateMachine(typeof(ChangeWritePasswordStateMachine))]
            internal Task<FSharpResult<int, Exception>> ChangeWritePassword(ApiSession session, CancellationToken cancellationToken)
            {
                ChangeWritePasswordStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<int, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct ChangeWritePasswordStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<int, Exception>> builder;

                public ChangeWritePasswordOperation owner;

                public ApiSession session;

                /// <summary>
                /// Same reply type as NoContentOperation, but this operation's Result carries an
                /// int instead of a bool.
                /// </summary>
                private TaskAwaiter<ApiResult<NoContentResult>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds an ObtainLicenseRequest and a client. Its method takes no ApiSession, only a
        /// cancellation token.
        /// </summary>
        private sealed class PreviewLicenseOperation
        {
            public ObtainLicenseRequest request;

            public ExtendedMorphServerApiClient client;

            /// <summary>
            /// The machine receives owner and token; it has no session field at all.
            /// </summary>
            [AsyncStateMachine(typeof(PreviewLicenseStateMachine))]
            internal Task<FSharpResult<PreviewLicenseResponse, Exception>> GetPreviewLicense(CancellationToken cancellationToken)
            {
                PreviewLicenseStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<PreviewLicenseResponse, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct PreviewLicenseStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<PreviewLicenseResponse, Exception>> builder;

                public PreviewLicenseOperation owner;

                public CancellationToken token;

                /// <summary>
                /// Awaiter over ApiResult&lt;PreviewLicenseResponseDto&gt;; the caller receives a
                /// PreviewLicenseResponse.
                /// </summary>
                private TaskAwaiter<ApiResult<PreviewLicenseResponseDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a key, a name and an isEnabled flag; it awaits a ComputationItemDto and yields a
        /// ComputationItem.
        /// </summary>
        private sealed class ComputationItemOperation
        {
            public ExtendedMorphServerApiClient client;

            public string key;

            public string name;

            /// <summary>
            /// Enabled flag kept with key and name.
            /// </summary>
            public bool isEnabled;

            [AsyncStateMachine(typeof(ComputationItemStateMachine))]
            internal Task<FSharpResult<ComputationItem, Exception>> GetComputationItem(ApiSession session, CancellationToken cancellationToken)
            {
                ComputationItemStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<ComputationItem, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct ComputationItemStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<ComputationItem, Exception>> builder;

                public ComputationItemOperation owner;

                public ApiSession session;

                public CancellationToken token;

                /// <summary>
                /// Pending DTO result kept across a suspension.
                /// </summary>
                private TaskAwaiter<ApiResult<ComputationItemDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a CreateIssueRequest and a name; it awaits an IssueDto and yields an Issue inside
        /// an F# Result.
        /// </summary>
        private sealed class CreateIssueOperation
        {
            public CreateIssueRequest request;

            public ExtendedMorphServerApiClient client;

            public string name;

            /// <summary>
            /// Copies the session and the token onto the machine before starting it.
            /// </summary>
            [AsyncStateMachine(typeof(CreateIssueStateMachine))]
            internal Task<FSharpResult<Issue, Exception>> CreateIssue(ApiSession session, CancellationToken cancellationToken)
            {
                CreateIssueStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<Issue, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct CreateIssueStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<Issue, Exception>> builder;

                public CreateIssueOperation owner;

                public ApiSession session;

                public CancellationToken token;

                private TaskAwaiter<ApiResult<IssueDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a key, an item Guid and an optional amount; it awaits a CatalogComputedMetricDto
        /// and yields a CatalogItemComputedMetric.
        /// </summary>
        private sealed class CatalogItemComputedMetricOperation
        {
            public ExtendedMorphServerApiClient client;

            public string key;

            public Guid itemId;

            /// <summary>
            /// Nullable, so an absent amount is a legal value here.
            /// </summary>
            public decimal? amount;

            [AsyncStateMachine(typeof(CatalogItemComputedMetricStateMachine))]
            internal Task<FSharpResult<CatalogItemComputedMetric, Exception>> GetCatalogItemComputedMetric(ApiSession session, CancellationToken cancellationToken)
            {
                CatalogItemComputedMetricStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<CatalogItemComputedMetric, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct CatalogItemComputedMetricStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<CatalogItemComputedMetric, Exception>> builder;

                public CatalogItemComputedMetricOperation owner;

                public ApiSession session;

                public CancellationToken token;

                private TaskAwaiter<ApiResult<CatalogComputedMetricDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a key, an item Guid and four bool flags; it awaits the same CatalogEntityDto as
        /// CatalogItemOperation but yields a CatalogItemBase.
        /// </summary>
        private sealed class CatalogItemBaseOperation
        {
            public ExtendedMorphServerApiClient client;

            public string key;

            public Guid itemId;

            /// <summary>
            /// flag1 through flag4 are plain bools stored for the machine to read through owner.
            /// </summary>
            public bool flag1;

            public bool flag2;

            public bool flag3;

            public bool flag4;

            [AsyncStateMachine(typeof(CatalogItemBaseStateMachine))]
            internal Task<FSharpResult<CatalogItemBase, Exception>> GetCatalogItemBase(ApiSession session, CancellationToken cancellationToken)
            {
                CatalogItemBaseStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<CatalogItemBase, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct CatalogItemBaseStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<CatalogItemBase, Exception>> builder;

                public CatalogItemBaseOperation owner;

                public ApiSession session;

                public CancellationToken token;

                /// <summary>
                /// Same awaited DTO type as in CatalogItemStateMachine.
                /// </summary>
                private TaskAwaiter<ApiResult<CatalogEntityDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        /// <summary>
        /// Holds a key, a Stream and a file name; the Result carries the
        /// CatalogInputDatasetTicketDto exactly as awaited, with no conversion to another type.
        /// </summary>
        private sealed class DatasetTicketOperation
        {
            public ExtendedMorphServerApiClient client;

            public string key;

            /// <summary>
            /// Stream supplied by the caller along with fileName.
            /// </summary>
            public Stream content;

            public string fileName;

            [AsyncStateMachine(typeof(DatasetTicketStateMachine))]
            internal Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> GetDatasetTicket(ApiSession session, CancellationToken cancellationToken)
            {
                DatasetTicketStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.session = session;
                stateMachine.token = cancellationToken;
                stateMachine.builder = AsyncTaskMethodBuilder<FSharpResult<CatalogInputDatasetTicketDto, Exception>>.Create();
                stateMachine.state = -1;
                stateMachine.builder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            [StructLayout(LayoutKind.Auto)]
            internal partial struct DatasetTicketStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder<FSharpResult<CatalogInputDatasetTicketDto, Exception>> builder;

                public DatasetTicketOperation owner;

                public ApiSession session;

                public CancellationToken token;

                /// <summary>
                /// The awaited DTO type matches the success type of the returned Result.
                /// </summary>
                private TaskAwaiter<ApiResult<CatalogInputDatasetTicketDto>> awaiter;

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        private sealed partial class StaticDatasetStreamingClosure
        {
            /// <summary>
            /// Client used for the streaming call.
            /// </summary>
            public ExtendedMorphServerApiClient client;

            public string key;

            /// <summary>
            /// Catalog item whose dataset is streamed.
            /// </summary>
            public CatalogItem item;

            /// <summary>
            /// Token stored on the closure, apart from the one passed to StreamStaticDataset.
            /// </summary>
            public CancellationToken token;

            /// <summary>
            /// DatasetResult value held on the closure next to the item.
            /// </summary>
            public DatasetResult result;

            /// <summary>
            /// Returns a plain Task&lt;StaticDatasetStreamingData&gt; rather than an FSharpResult.
            /// Its machine uses differently named fields (Context, Session, CancellationToken2,
            /// Builder, State) but starts the same way: zeroed struct, fields set, state -1, Start,
            /// then the Task.
            /// </summary>
            [AsyncStateMachine(typeof(StaticDatasetStreamingStateMachine))]
            internal Task<StaticDatasetStreamingData> StreamStaticDataset(ApiSession session, CancellationToken cancellationToken)
            {
                StaticDatasetStreamingStateMachine stateMachine = default;
                stateMachine.Context = this;
                stateMachine.Session = session;
                stateMachine.CancellationToken2 = cancellationToken;
                stateMachine.Builder = AsyncTaskMethodBuilder<StaticDatasetStreamingData>.Create();
                stateMachine.State = -1;
                stateMachine.Builder.Start(ref stateMachine);
                return stateMachine.Builder.Task;
            }
        }
    }
}
