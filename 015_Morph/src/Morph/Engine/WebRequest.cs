/*
 * Runs the three web-request actions (single request, iterate, and web API import) and turns what
 * they return into an ActionResult. Each Execute overload wraps a closure and hands it to
 * TplPrimitives.runAsTask. When that closure is invoked, it resolves a WebLocationDataConnector
 * through GetWebLocationDataConnector, creates a fresh WebRequestValidationContext, and builds a
 * driver from both. It then passes a body closure and a cleanup closure, each holding that same
 * driver, to TplPrimitives.tryFinally. The BuildActionResult overloads combine the validation
 * warnings with the action's new fields. ParallelProcessingContext holds the driver, validation
 * context and per-request result slots that parallel requests share, and CombineParallelResults
 * appends those slots.
 */
namespace Morph.Engine
{
    using Ply;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.DataDrivers.WebRequests;
    using Morph.Engine.Types;
    using Morph.FSContracts;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Unit = Microsoft.FSharp.Core.Unit;

    internal static partial class WebRequest
    {
        /// <summary>
        /// Chooses how the connector is obtained from webLocationDefinition.Type. It is called by
        /// the WebRequestAction, IterateWebRequestAction and ImportWebApiAction closures before any
        /// driver exists, so a failure here surfaces before there is anything to clean up.
        /// </summary>
        internal static WebLocationDataConnector GetWebLocationDataConnector(EvaluationContext evaluationContext, DataConnectorDefinition dataConnectorDefinition, ParameterCollection actionParameters, WebLocationDefinition webLocationDefinition, MetaDataset firstInput)
        {
            switch (webLocationDefinition.Type)
            {
                case WebLocationType.DataConnector:
                    {
                        // The DataConnector case resolves a connector from the definition, typed
                        // as WebLocationDataConnector. It looks it up against the run session's
                        // shared connector set and the project's data connectors, and also passes
                        // the action parameters.
                        return dataConnectorDefinition.GetDataConnector<WebLocationDataConnector>(evaluationContext.RunSessionConfig.SharedConnectorSet, evaluationContext.Model.Project.DataConnectors, actionParameters);
                    }
                case WebLocationType.BaseUrl:
                    {
                        // The BaseUrl case builds a connector from the action's own web location,
                        // its parameters and the first input dataset instead of a stored
                        // connector.
                        return WebLocationDataConnectorHelper.BuildFromActionBaseUrl(webLocationDefinition, actionParameters, firstInput);
                    }
                default:
                    // Any other WebLocationType value throws a plain Exception. A new location
                    // type needs its own case here before actions that use it can run.
                    throw new Exception("%A");
            }
        }

        internal static Ply<ActionResult> BuildActionResult(EvaluationContext evaluationContext, WebRequestAction action, WebRequestValidationContext webRequestValidationContext, Field[] localFields)
        {
            // The warnings are read at the moment this runs. Anything the validation context
            // records after this call is not part of the result.
            string[] warnings = webRequestValidationContext.GetWarnings();
            // localFields holds the request output. localFields2 is what the action derives from
            // it, and it is the whole result unless the keep-columns branch below applies.
            Field[] localFields2 = action.NewFields(localFields);
            WebResponseMode responseMode = action.ResponseMode;
            bool keepColumnsFromInputDataset = action.KeepColumnsFromInputDataset;
            // Input columns are kept only when the response mode is ReturnAsResult and
            // KeepColumnsFromInputDataset is set. In every other mode the flag has no effect and
            // only the new fields are returned.
            switch (responseMode)
            {
                case WebResponseMode.ReturnAsResult:
                    if (keepColumnsFromInputDataset)
                    {
                        // The input columns come from the action's FirstInput dataset, not from
                        // the request output.
                        Field[] fields = ((action).FirstInput).Dataset.Fields;
                        // CopyFieldsFunc keeps no state, so one shared instance is reused rather
                        // than allocating a function object on each call.
                        FSharpFunc<Field[], Field[]> copyFields = CopyFieldsFunc.Instance;
                        // Input fields come first and the response fields follow. For example, 3
                        // input columns and 2 response columns give 5 fields in that order. The
                        // combine goes through FieldPadding.AppendFieldsParallel with a copy function, while the iterate
                        // variant joins the arrays directly.
                        Field[] combinedFields = FieldPadding.AppendFieldsParallel(fields, localFields2, copyFields, evaluationContext.CancellationToken);
                        // As in the other two builders, the third argument is always an empty
                        // Warning array and the fourth is null. Only the string warnings carry
                        // validation messages.
                        return new Ply<ActionResult>(new ActionResult(combinedFields, warnings, new Warning[0], null));
                    }
                    // break drops to the shared return below, so this mode with the flag off ends
                    // the same way as every other mode.
                    break;
            }
            return new Ply<ActionResult>(new ActionResult(localFields2, warnings, new Warning[0], null));
        }

        /// <summary>
        /// Execute for a single WebRequestAction. All the work happens inside
        /// WebRequestClosure.Invoke, and runAsTask exposes its Ply result as a Task.
        /// </summary>
        internal static Task<ActionResult> Execute(EvaluationContext context, WebRequestAction action)
        {
            return TplPrimitives.runAsTask<ActionResult>(new WebRequestClosure(context, action));
        }

        /// <summary>
        /// Reads every slot of the shared results array, in array order, and appends the slots with
        /// DatasetModule.appendMany. The evaluation context's cancellation token is passed so a
        /// long append can be cancelled. The result is wrapped in a Ply that is already complete.
        /// </summary>
        internal static Ply<Field[]> CombineParallelResults(EvaluationContext context, ParallelProcessingContext parallelProcessingContext, Unit u)
        {
            // This reads the same array object that ParallelProcessingContext was built with, so
            // slots filled by the parallel requests are visible here.
            Field[][] value = parallelProcessingContext.results;
            return new Ply<Field[]>(Morph.DataServices.DatasetModule.appendMany(context.CancellationToken, value));
        }

        /// <summary>
        /// The iterate counterpart of the builder above. It needs no EvaluationContext because it
        /// never uses the cancellation token.
        /// </summary>
        internal static Ply<ActionResult> BuildActionResult(IterateWebRequestAction action, WebRequestValidationContext webRequestValidationContext, Field[] localFields)
        {
            Field[] localFields2 = action.NewFields(localFields);
            string[] warnings = webRequestValidationContext.GetWarnings();
            WebResponseMode responseMode = action.ResponseMode;
            bool keepColumnsFromInputDataset = action.KeepColumnsFromInputDataset;
            switch (responseMode)
            {
                case WebResponseMode.ReturnAsResult:
                    if (keepColumnsFromInputDataset)
                    {
                        Field[] fields = ((action).FirstInput).Dataset.Fields;
                        // ArrayModule.Append returns a new array with the input fields first and
                        // the response fields after them. For example, 4 input columns and 1
                        // response column give 5 fields with the response column last.
                        return new Ply<ActionResult>(new ActionResult(ArrayModule.Append<Field>(fields, localFields2), warnings, new Warning[0], null));
                    }
                    break;
            }
            return new Ply<ActionResult>(new ActionResult(localFields2, warnings, new Warning[0], null));
        }

        /// <summary>
        /// Execute for IterateWebRequestAction. IterateWebRequestClosure resolves the connector,
        /// applies the degree of parallelism and builds the driver.
        /// </summary>
        internal static Task<ActionResult> Execute(EvaluationContext context, IterateWebRequestAction action)
        {
            return TplPrimitives.runAsTask<ActionResult>(new IterateWebRequestClosure(context, action));
        }

        /// <summary>
        /// The import builder has no response-mode or keep-columns handling. Its result is always
        /// the action's new fields plus the validation warnings.
        /// </summary>
        internal static Ply<ActionResult> BuildActionResult(ImportWebApiAction action, WebRequestValidationContext webRequestValidationContext, Field[] localFields)
        {
            string[] warnings = webRequestValidationContext.GetWarnings();

            return new Ply<ActionResult>(new ActionResult(action.NewFields(localFields), warnings, new Warning[0], null));
        }

        /// <summary>
        /// Execute for ImportWebApiAction. It is wired the same way as the other two Execute
        /// overloads but goes through ImportWebApiClosure.
        /// </summary>
        internal static Task<ActionResult> Execute(EvaluationContext context, ImportWebApiAction action)
        {
            return TplPrimitives.runAsTask<ActionResult>(new ImportWebApiClosure(context, action));
        }

        [Serializable]
        internal sealed partial class IterateResultClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// IterateResultClosure captures the action and validation context that the iterate
            /// BuildActionResult overload takes, plus an awaiter for a Field[] task. Its result
            /// type matches that builder's Ply&lt;ActionResult&gt;.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IterateWebRequestAction action;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode]
            internal IterateResultClosure(IterateWebRequestAction action, WebRequestValidationContext webRequestValidationContext, TaskAwaiter<Field[]> awt)
            {
                this.action = action;
                this.webRequestValidationContext = webRequestValidationContext;
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class IterateProcessingClosure : FSharpFunc<Unit, Ply<Field[]>>
        {
            /// <summary>
            /// IterateProcessingClosure carries everything needed to process an iterate action's
            /// requests. That covers the context, action, row count, validation context and driver,
            /// both ways of processing a request, and the request sequence.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public EvaluationContext context;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IterateWebRequestAction action;

            /// <summary>
            /// length is the value taken from Item3 of the action's Properties in
            /// IterateWebRequestClosure. The same value is added to the step count there.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int length;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver driver;

            /// <summary>
            /// The signature matches ParallelProcessing.ProcessRequest: a shared context, one
            /// request and an int, returning a Task with no value.
            /// </summary>
            public Func<WebRequest.ParallelProcessingContext, Morph.DataDrivers.WebRequests.WebRequest, int, Task> parallelProcessing;

            /// <summary>
            /// The signature matches SequentialProcessingFunc: one request in, a Task of that
            /// request's fields out.
            /// </summary>
            public FSharpFunc<Morph.DataDrivers.WebRequests.WebRequest, Task<Field[]>> sequentialProcessing;

            /// <summary>
            /// These are the requests the closure works through. It is held as an IEnumerable, so
            /// nothing here fixes its count or whether it can be read more than once.
            /// </summary>
            public IEnumerable<Morph.DataDrivers.WebRequests.WebRequest> sequence;

            [DebuggerNonUserCode]
            internal IterateProcessingClosure(EvaluationContext context, IterateWebRequestAction action, int length, WebRequestValidationContext webRequestValidationContext, WebRequestDriver driver, Func<WebRequest.ParallelProcessingContext, Morph.DataDrivers.WebRequests.WebRequest, int, Task> parallelProcessing, FSharpFunc<Morph.DataDrivers.WebRequests.WebRequest, Task<Field[]>> sequentialProcessing, IEnumerable<Morph.DataDrivers.WebRequests.WebRequest> sequence)
            {
                this.context = context;
                this.action = action;
                this.length = length;
                this.webRequestValidationContext = webRequestValidationContext;
                this.driver = driver;
                this.parallelProcessing = parallelProcessing;
                this.sequentialProcessing = sequentialProcessing;
                this.sequence = sequence;
            }
        }

        [Serializable]
        internal sealed partial class ParallelCompletionClosure : FSharpFunc<Unit, Ply<Field[]>>
        {
            /// <summary>
            /// ParallelCompletionClosure holds a context, a ParallelProcessingContext and a
            /// non-generic TaskAwaiter, so it waits on a Task that yields no value. Its first two
            /// fields match the arguments of CombineParallelResults, and its result type matches
            /// Ply&lt;Field[]&gt;.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public EvaluationContext context;

            public ParallelProcessingContext parallelProcessingContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter awt;

            [DebuggerNonUserCode]
            internal ParallelCompletionClosure(EvaluationContext context, WebRequest.ParallelProcessingContext parallelProcessingContext, TaskAwaiter awt)
            {
                this.context = context;
                this.parallelProcessingContext = parallelProcessingContext;
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class FieldsAwaitClosure : FSharpFunc<Unit, Ply<Field[]>>
        {
            /// <summary>
            /// FieldsAwaitClosure only holds an awaiter of Field[] and yields Ply&lt;Field[]&gt;.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode]
            internal FieldsAwaitClosure(TaskAwaiter<Field[]> awt)
            {
                this.awt = awt;
            }
        }

        /// <summary>
        /// IterateWebRequestClosure is the entry closure for IterateWebRequestAction. It does all
        /// the setup and then delegates to a body inside tryFinally so the driver has a cleanup
        /// step.
        /// </summary>
        [Serializable]
        internal sealed class IterateWebRequestClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public IterateWebRequestAction action;

            [DebuggerNonUserCode]
            internal IterateWebRequestClosure(EvaluationContext context, IterateWebRequestAction action)
            {
                this.context = context;
                this.action = action;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                int length;
                WebRequestValidationContext webRequestValidationContext;
                WebRequestDriver disposable;
                // Only Item3 of the Properties tuple is used here. The dataset and field array in
                // Item1 and Item2 are not read by this method.
                Tuple<Dataset, Field[], int> properties = action.Properties;
                length = properties.Item3;
                // This adds the row count from the action's properties to the counter in
                // context.Model.StepCount before any request is sent, so the amount is recorded even if
                // the requests later fail.
                context.SetStepCount(context.Model.StepCount.contents + length);

                // A new validation context is created for each run. The driver and the body share
                // it, so the warnings the builder later reads are those recorded during this run
                // only.
                webRequestValidationContext = new WebRequestValidationContext();

                int parallelism;
                // The configured DegreeOfParallelism applies only when SendRequestsInParallel is
                // set. For example, with the flag off and DegreeOfParallelism 8, the driver is
                // built with 1. The value is not checked here, so zero or a negative number
                // reaches the driver builder unchanged.
                if (action.SendRequestsInParallel)
                {
                    parallelism = action.DegreeOfParallelism;
                }
                else
                {
                    parallelism = 1;
                }
                int degreeOfParallelism = parallelism;

                // The connector is resolved before the driver is built. If resolution throws,
                // Invoke exits before tryFinally is reached and no driver exists.
                WebLocationDataConnector webLocationDataConnector = WebRequest.GetWebLocationDataConnector(context, action.DataConnectorDefinition, action.Module.Parameters, action.WebLocationDefinition, (action).FirstInput);

                // The driver gets the same validation context created above and the
                // CookieContainer from the run session config. The other two closures pass that
                // same container.
                disposable = WebRequestDriverBuilder.Build(webLocationDataConnector, webRequestValidationContext, degreeOfParallelism, context.RunSessionConfig.CookieContainer);

                // The body and the cleanup closure receive the same driver instance. The cleanup
                // is registered as the finally part, so it still follows when the body fails.
                return TplPrimitives.tryFinally<ActionResult>(new IterateWebRequestBody(context, action, length, webRequestValidationContext, disposable), new IterateWebRequestCleanup(disposable));
            }
        }

        /// <summary>
        /// IterateWebRequestBody holds the state that the try part of tryFinally needs. It holds no
        /// logic of its own.
        /// </summary>
        [Serializable]
        internal sealed class IterateWebRequestBody : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public IterateWebRequestAction action;

            public int length;

            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver disposable;

            [DebuggerNonUserCode]
            internal IterateWebRequestBody(EvaluationContext context, IterateWebRequestAction action, int length, WebRequestValidationContext webRequestValidationContext, WebRequestDriver disposable)
            {
                this.context = context;
                this.action = action;
                this.length = length;
                this.webRequestValidationContext = webRequestValidationContext;
                this.disposable = disposable;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                // This passes the iterate overload of ExecuteWithDriver the row count, which the
                // other two action bodies do not take.
                return WebRequest.ExecuteWithDriver(context, action, length, webRequestValidationContext, disposable);
            }
        }

        [Serializable]
        internal sealed partial class IterateWebRequestCleanup : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// IterateWebRequestCleanup holds the driver that the finally part of the iterate
            /// tryFinally is given.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver disposable;

            [DebuggerNonUserCode]
            internal IterateWebRequestCleanup(WebRequestDriver disposable)
            {
                this.disposable = disposable;
            }
        }

        /// <summary>
        /// ParallelProcessingContext is an F# record type with four fields and structural equality
        /// and hashing. One instance is shared by all parallel requests of a run, so they use one
        /// driver, one validation context and one results array.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        [Serializable]
        internal sealed class ParallelProcessingContext : IEquatable<ParallelProcessingContext>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal EvaluationContext evaluationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal WebRequestDriver webRequestDriver;

            /// <summary>
            /// The array passed to the constructor is stored by reference, not copied. Writes into
            /// its slots made through any holder of the array show up in CombineParallelResults.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Field[][] results;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal WebRequestValidationContext validationContext;

            /// <summary>
            /// The constructor parameter named fields is stored as results. The other three
            /// parameters are stored under their own names.
            /// </summary>
            internal ParallelProcessingContext(EvaluationContext evaluationContext, WebRequestDriver webRequestDriver, Field[][] fields, WebRequestValidationContext webRequestValidationContext)
            {
                this.evaluationContext = evaluationContext;
                this.webRequestDriver = webRequestDriver;
                this.results = fields;
                this.validationContext = webRequestValidationContext;
            }

            /// <summary>
            /// The CompilationMapping indexes 0 to 3 give the record's field order: context,
            /// driver, results, validation context.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal EvaluationContext Context => evaluationContext;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal WebRequestDriver Driver => webRequestDriver;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal Field[][] Results => results;

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal WebRequestValidationContext ValidationContext => validationContext;

            /// <summary>
            /// Formats the record with F# structured printing through PrintfModule, using the
            /// format string as written.
            /// </summary>
            public override string ToString()
            {
                PrintfFormat<FSharpFunc<ParallelProcessingContext, string>, Unit, string, string, ParallelProcessingContext>
                    format = new PrintfFormat<FSharpFunc<ParallelProcessingContext, string>, Unit, string, string, ParallelProcessingContext>("%+0.8A");

                return PrintfModule.PrintFormatToStringThen<FSharpFunc<ParallelProcessingContext, string>>(format)
                    .Invoke(this);
            }

            /// <summary>
            /// The fields are mixed in reverse declaration order: validationContext, results,
            /// webRequestDriver, then evaluationContext. Each step adds the field's hash under the
            /// given comparer to the running value shifted left by 6 and right by 2, then adds the
            /// fixed constant. Changing the order changes every hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;

                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<WebRequestValidationContext>(comp, validationContext) + ((num << 6) + (num >> 2)));

                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field[][]>(comp, results) + ((num << 6) + (num >> 2)));

                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<WebRequestDriver>(comp, webRequestDriver) + ((num << 6) + (num >> 2)));

                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<EvaluationContext>(comp, evaluationContext) + ((num << 6) + (num >> 2)));

                    return num;
                }
                return 0;
            }

            /// <summary>
            /// Hashing without a comparer argument uses LanguagePrimitives.GenericEqualityComparer,
            /// so it follows the same path as the comparer overload.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// An argument that is not a ParallelProcessingContext gives false. Otherwise the
            /// fields are compared in declaration order with the given comparer, and the first
            /// mismatch returns false without checking the rest.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    ParallelProcessingContext other = obj as ParallelProcessingContext;
                    if (other != null)
                    {
                        EvaluationContext evaluationContext1 = evaluationContext;

                        EvaluationContext evaluationContext2 = other.evaluationContext;

                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<EvaluationContext>(comp, evaluationContext1, evaluationContext2))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<WebRequestDriver>(comp, webRequestDriver, other.webRequestDriver))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field[][]>(comp, results, other.results))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<WebRequestValidationContext>(comp, validationContext, other.validationContext);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                if (obj == null)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The typed overload compares evaluationContext through its own Equals. The other
            /// three fields use F# generic ER equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(ParallelProcessingContext obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (evaluationContext.Equals(obj.evaluationContext))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<WebRequestDriver>(webRequestDriver, obj.webRequestDriver))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field[][]>(results, obj.results))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<WebRequestValidationContext>(validationContext, obj.validationContext);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                if (obj == null)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// An object of any other type, or null, gives false here. A matching object goes to
            /// the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ParallelProcessingContext other = obj as ParallelProcessingContext;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// ImportWebApiClosure is the entry closure for ImportWebApiAction. Unlike the other two
        /// entry closures, it builds a single WebRequest up front and uses an ImportWebApiDriver,
        /// which takes the action's ParsingMode and no degree of parallelism.
        /// </summary>
        [Serializable]
        internal sealed class ImportWebApiClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public ImportWebApiAction action;

            [DebuggerNonUserCode]
            internal ImportWebApiClosure(EvaluationContext context, ImportWebApiAction action)
            {
                this.context = context;
                this.action = action;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                WebLocationDataConnector webLocationDataConnector = WebRequest.GetWebLocationDataConnector(context, action.DataConnectorDefinition, action.Module.Parameters, action.WebLocationDefinition, (action).FirstInput);

                // The request is built from the action, the project and the first input before the
                // validation context and driver exist. If building it throws, there is no driver
                // to clean up.
                Morph.DataDrivers.WebRequests.WebRequest webRequest = WebRequestBuilder.Build(action, context.Model.Project, (action).FirstInput);

                WebRequestValidationContext webRequestValidationContext = new WebRequestValidationContext();

                // The driver shares the validation context created just above and the run
                // session's CookieContainer, as the WebRequestDriver builds do.
                ImportWebApiDriver disposable = ImportWebApiDriverBuilder.Build(webLocationDataConnector, action.ParsingMode, webRequestValidationContext, context.RunSessionConfig.CookieContainer);

                // The body gets the prebuilt request along with the driver. The cleanup closure
                // holds the same driver so it is the finally part of tryFinally.
                return TplPrimitives.tryFinally<ActionResult>(new ImportWebApiBody(context, action, webRequest, webRequestValidationContext, disposable), new ImportWebApiCleanup(disposable));
            }
        }

        /// <summary>
        /// ImportWebApiBody holds the try-part state, including the single prebuilt request that
        /// its ExecuteWithDriver overload takes.
        /// </summary>
        [Serializable]
        internal sealed class ImportWebApiBody : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public ImportWebApiAction action;

            public Morph.DataDrivers.WebRequests.WebRequest webRequest;

            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ImportWebApiDriver disposable;

            [DebuggerNonUserCode]
            internal ImportWebApiBody(EvaluationContext context, ImportWebApiAction action, Morph.DataDrivers.WebRequests.WebRequest webRequest, WebRequestValidationContext webRequestValidationContext, ImportWebApiDriver disposable)
            {
                this.context = context;
                this.action = action;
                this.webRequest = webRequest;
                this.webRequestValidationContext = webRequestValidationContext;
                this.disposable = disposable;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return WebRequest.ExecuteWithDriver(context, action, webRequest, webRequestValidationContext, disposable);
            }
        }

        [Serializable]
        internal sealed partial class ImportWebApiCleanup : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// ImportWebApiCleanup holds the ImportWebApiDriver given to the finally part of the
            /// import tryFinally.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ImportWebApiDriver disposable;

            [DebuggerNonUserCode]
            internal ImportWebApiCleanup(ImportWebApiDriver disposable)
            {
                this.disposable = disposable;
            }
        }

        [Serializable]
        internal sealed partial class ImportWebApiResultClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// ImportWebApiResultClosure holds the action and validation context that the import
            /// BuildActionResult overload takes, plus an awaiter for a Field[] task.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ImportWebApiAction action;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode]
            internal ImportWebApiResultClosure(ImportWebApiAction action, WebRequestValidationContext webRequestValidationContext, TaskAwaiter<Field[]> awt)
            {
                this.action = action;
                this.webRequestValidationContext = webRequestValidationContext;
                this.awt = awt;
            }
        }

        /// <summary>
        /// WebRequestClosure is the entry closure for a single WebRequestAction. Its setup follows
        /// the same order as the iterate closure but records no step count.
        /// </summary>
        [Serializable]
        internal sealed class WebRequestClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public WebRequestAction action;

            [DebuggerNonUserCode]
            internal WebRequestClosure(EvaluationContext context, WebRequestAction action)
            {
                this.context = context;
                this.action = action;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                WebLocationDataConnector webLocationDataConnector = WebRequest.GetWebLocationDataConnector(context,
                                                                                                          action.DataConnectorDefinition,
                                                                                                          action.Module.Parameters,
                                                                                                          action.WebLocationDefinition,
                                                                                                          (action).FirstInput);

                WebRequestValidationContext webRequestValidationContext =
                                                     new WebRequestValidationContext();

                // The degree of parallelism is fixed at 1 for this action type, whatever the
                // action's settings.
                WebRequestDriver disposable =
                                            WebRequestDriverBuilder.Build(webLocationDataConnector,
                                                                          webRequestValidationContext,
                                                                          1,
                                                                          context.RunSessionConfig.CookieContainer);

                // The body and cleanup closures share one driver, so the cleanup registered as
                // finally always receives the driver the body used.
                return TplPrimitives.tryFinally<ActionResult>(new WebRequestBody(context, action, webRequestValidationContext, disposable), new WebRequestCleanup(disposable));
            }
        }

        /// <summary>
        /// WebRequestBody holds the try-part state. Its ExecuteWithDriver overload takes no row
        /// count and no prebuilt request.
        /// </summary>
        [Serializable]
        internal sealed class WebRequestBody : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public WebRequestAction action;

            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver disposable;

            [DebuggerNonUserCode]
            internal WebRequestBody(EvaluationContext context, WebRequestAction action, WebRequestValidationContext webRequestValidationContext, WebRequestDriver disposable)
            {
                this.context = context;
                this.action = action;
                this.webRequestValidationContext = webRequestValidationContext;
                this.disposable = disposable;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return WebRequest.ExecuteWithDriver(context, action, webRequestValidationContext, disposable);
            }
        }

        [Serializable]
        internal sealed partial class WebRequestCleanup : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// WebRequestCleanup holds the driver given to the finally part of the single-request
            /// tryFinally.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver disposable;

            [DebuggerNonUserCode]
            internal WebRequestCleanup(WebRequestDriver disposable)
            {
                this.disposable = disposable;
            }
        }

        [Serializable]
        internal sealed partial class WebRequestResultClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// WebRequestResultClosure also holds the EvaluationContext, unlike the other two
            /// result closures. That matches the WebRequestAction builder, the only one that takes
            /// a context, which it needs for the cancellation token.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public EvaluationContext context;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestAction action;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode]
            internal WebRequestResultClosure(EvaluationContext context, WebRequestAction action, WebRequestValidationContext webRequestValidationContext, TaskAwaiter<Field[]> awt)
            {
                this.context = context;
                this.action = action;
                this.webRequestValidationContext = webRequestValidationContext;
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class ParallelRequestClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// ParallelRequestClosure is created once for each ProcessRequest call. It captures the
            /// shared context, one request and the int argument.
            /// </summary>
            public ParallelProcessingContext parallelProcessingContext;

            public Morph.DataDrivers.WebRequests.WebRequest webRequest;

            public int i;

            [DebuggerNonUserCode]
            internal ParallelRequestClosure(ParallelProcessingContext parallelProcessingContext, Morph.DataDrivers.WebRequests.WebRequest webRequest, int i)
            {
                this.parallelProcessingContext = parallelProcessingContext;
                this.webRequest = webRequest;
                this.i = i;
            }
        }

        [Serializable]
        internal sealed partial class ParallelRequestResultClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// ParallelRequestResultClosure holds the shared context, the int and an awaiter for
            /// one request's Field[].
            /// </summary>
            public ParallelProcessingContext parallelProcessingContext;

            public int i;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode]
            internal ParallelRequestResultClosure(ParallelProcessingContext parallelProcessingContext, int i, TaskAwaiter<Field[]> awt)
            {
                this.parallelProcessingContext = parallelProcessingContext;
                this.i = i;
                this.awt = awt;
            }
        }

        /// <summary>
        /// ParallelProcessing holds the function whose signature matches the parallelProcessing
        /// delegate of IterateProcessingClosure.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class ParallelProcessing
        {
            /// <summary>
            /// Wraps one request in a ParallelRequestClosure and runs it with TplPrimitives.run,
            /// which gives a ValueTask of Unit. The Unit value carries nothing, so callers get only
            /// a non-generic Task.
            /// </summary>
            internal static Task ProcessRequest(ParallelProcessingContext context, Morph.DataDrivers.WebRequests.WebRequest request, int i)
            {
                FSharpFunc<Unit, Ply<Unit>> sequence1 = new ParallelRequestClosure(context, request, i);

                ValueTask<Unit> valueTask = TplPrimitives.run<Unit>(sequence1);

                // IsCompletedSuccessfully is true only when the work finished without fault or
                // cancellation. Returning the shared Task.CompletedTask then skips converting the
                // ValueTask.
                if (valueTask.IsCompletedSuccessfully)
                    return Task.CompletedTask;
                // A pending, faulted or cancelled ValueTask is converted with AsTask, so its
                // exception or cancellation reaches whoever awaits the Task.
                return valueTask.AsTask();
            }
        }

        /// <summary>
        /// CopyFieldsFunc makes a shallow copy. The new array holds the same Field references, so
        /// only the array itself is distinct.
        /// </summary>
        [Serializable]
        internal sealed class CopyFieldsFunc : FSharpFunc<Field[], Field[]>
        {
            [DebuggerNonUserCode]
            internal CopyFieldsFunc()
            {
            }

            /// <summary>
            /// One shared instance is enough because the function keeps no state between calls.
            /// </summary>
            internal static readonly WebRequest.CopyFieldsFunc Instance = new WebRequest.CopyFieldsFunc();

            public override Field[] Invoke(Field[] arr)
            {
                // A null array raises ArgumentNullException rather than a NullReferenceException
                // from Length.
                if (object.ReferenceEquals(arr, null))
                {
                    throw new ArgumentNullException(nameof(arr));
                }
                // An empty input gives a new empty array. For example, [a, b] gives a new array
                // [a, b]; replacing a slot in the copy leaves the original untouched, but both
                // still point to the same a and b.
                Field[] array = new Field[arr.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = arr[i];
                }
                return array;
            }
        }

        /// <summary>
        /// SequentialProcessingFunc runs one request at a time as its own Task. Every request it
        /// handles uses the same context, validation context and driver captured here.
        /// </summary>
        [Serializable]
        internal sealed class SequentialProcessingFunc : FSharpFunc<Morph.DataDrivers.WebRequests.WebRequest, Task<Field[]>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public EvaluationContext context;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver driver;

            [DebuggerNonUserCode]
            internal SequentialProcessingFunc(EvaluationContext context, WebRequestValidationContext webRequestValidationContext, WebRequestDriver driver)
            {
                this.context = context;
                this.webRequestValidationContext = webRequestValidationContext;
                this.driver = driver;
            }

            public override Task<Field[]> Invoke(Morph.DataDrivers.WebRequests.WebRequest webRequest)
            {
                // A new SequentialRequestClosure is made per request, so only the request varies
                // between calls.
                return TplPrimitives.runAsTask<Field[]>(new SequentialRequestClosure(context, webRequestValidationContext, driver, webRequest));
            }
        }

        [Serializable]
        internal sealed partial class SequentialRequestClosure : FSharpFunc<Unit, Ply<Field[]>>
        {
            /// <summary>
            /// SequentialRequestClosure holds the shared context, validation context and driver,
            /// plus the one request it was created for.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public EvaluationContext context;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestValidationContext webRequestValidationContext;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public WebRequestDriver driver;

            public Morph.DataDrivers.WebRequests.WebRequest webRequest;

            [DebuggerNonUserCode]
            internal SequentialRequestClosure(EvaluationContext context, WebRequestValidationContext webRequestValidationContext, WebRequestDriver driver, Morph.DataDrivers.WebRequests.WebRequest webRequest)
            {
                this.context = context;
                this.webRequestValidationContext = webRequestValidationContext;
                this.driver = driver;
                this.webRequest = webRequest;
            }
        }

        [Serializable]
        internal sealed partial class SequentialResultClosure : FSharpFunc<Unit, Ply<Field[]>>
        {
            /// <summary>
            /// SequentialResultClosure holds only an awaiter for a Field[] task and yields
            /// Ply&lt;Field[]&gt;.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode]
            internal SequentialResultClosure(TaskAwaiter<Field[]> awt)
            {
                this.awt = awt;
            }
        }
    }
}
