/*
 * Builds and runs three kinds of web action as tasks: a single web request, an iterated web
 * request and a web API import. Each Run method passes runAsTask a deferred function. That
 * function resolves a web location connector, creates a fresh validation context and a driver,
 * then runs an Execute method under tryFinally so the driver is disposed afterwards. The Build
 * result methods turn the returned fields into an action result that carries the validation
 * warnings. In import mode, they can also put the input dataset's fields in front. IterationState
 * bundles the context, driver, batches and validation context for an iteration.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.WebRequests;
using Morph.FSContracts;
using Ply;
using D = Morph.DataServices.DatasetModule;
using DB = Morph.Engine.EvaluationContext;
using MResult = Morph.Engine.Types.ActionResult;

internal static partial class WebActionFactory
{
    /// <summary>
    /// Created once and shared by every call; it is given to the parallel append step and returns a
    /// new array holding the same Field references.
    /// </summary>
    private static readonly FSharpFunc<Field[], Field[]> IdentityCopier = FSharpFunc<Field[], Field[]>.FromConverter(CopyFields);

    internal static WebLocationDataConnector BuildWebLocationConnector(
        DB ec,
        DataConnectorDefinition dcd,
        ParameterCollection parameters,
        WebLocationDefinition webLocation,
        MetaDataset firstInput)
    {
        // Connector locations come from the shared connector set and the project's connectors; Url
        // locations are built from the base url, parameters and first input; any other type
        // throws.
        switch (webLocation.Type)
        {
            case WebLocationType.Connector:
                return dcd.GetDataConnector<WebLocationDataConnector>(ec.RunSessionConfig.SharedConnectorSet, ec.Model.Project.DataConnectors, parameters);
            case WebLocationType.Url:
                return WebLocationDataConnectorHelper.BuildFromActionBaseUrl(webLocation, parameters, firstInput);
            default:
                throw new Exception(StringLookup.LookupString(-1667729097));
        }
    }

    internal static Ply<MResult> BuildWebRequestResult(
        DB ec,
        WebRequestAction a,
        WebRequestValidationContext validationContext,
        Field[] fields)
    {
        var warnings = validationContext.GetWarnings();
        var newFields = a.NewFields(fields);
        // Input columns are kept only when both conditions hold; otherwise the result holds just
        // the new fields.
        if (a.ResponseMode == WebResponseMode.Import && a.KeepColumnsFromInputDataset)
        {
            var inputFields = ((MetaDataset)a.FirstInput).Dataset.Fields;
            // Unlike BuildIterateResult, this path merges through the parallel append with the
            // run's cancellation token rather than a plain array append.
            var padded = FieldPadding.AppendFieldsParallel(inputFields, newFields, IdentityCopier, ec.CancellationToken);
            return new Ply<MResult>(new MResult(padded, warnings, Array.Empty<Warning>(), null));
        }
        return new Ply<MResult>(new MResult(newFields, warnings, Array.Empty<Warning>(), null));
    }

    internal static Task<MResult> RunWebRequestAction(
        DB ec,
        WebRequestAction a)
    {
        // Wrapping the work in a function means the connector and driver are built only when
        // runAsTask invokes it.
        return TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<MResult>>.FromConverter(u =>
        {
            var dc = BuildWebLocationConnector(ec, a.DataConnectorDefinition, a.Module.Parameters, a.WebLocationDefinition, (MetaDataset)a.FirstInput);
            var validationContext = new WebRequestValidationContext();
            // A single request always uses a degree of parallelism of 1.
            var driver = WebRequestDriverBuilder.Build(dc, validationContext, 1, ec.RunSessionConfig.CookieContainer);
            // The driver is disposed when execution ends, whether it completes or fails.
            return TplPrimitives.tryFinally(
                FSharpFunc<Unit, Ply<MResult>>.FromConverter(v => ExecuteWebRequest(ec, a, validationContext, driver)),
                DisposeDriver(driver));
        }));
    }

    internal static Ply<Field[]> AppendIterationFields(
        DB ec,
        IterationState state,
        Unit e)
    {
        var all = state.Batches;
        // Every batch in the state is merged into one field array, honouring cancellation.
        return new Ply<Field[]>(D.appendMany(ec.CancellationToken, all));
    }

    internal static Ply<MResult> BuildIterateResult(
        IterateWebRequestAction a,
        WebRequestValidationContext validationContext,
        Field[] fields)
    {
        var newFields = a.NewFields(fields);
        var warnings = validationContext.GetWarnings();
        if (a.ResponseMode == WebResponseMode.Import && a.KeepColumnsFromInputDataset)
        {
            var inputFields = ((MetaDataset)a.FirstInput).Dataset.Fields;
            // Input fields come first, then new fields: 3 input and 2 new give 5 fields in that
            // order.
            var combined = ArrayModule.Append(inputFields, newFields);
            return new Ply<MResult>(new MResult(combined, warnings, Array.Empty<Warning>(), null));
        }
        return new Ply<MResult>(new MResult(newFields, warnings, Array.Empty<Warning>(), null));
    }

    internal static Task<MResult> RunIterateWebRequestAction(
        DB ec,
        IterateWebRequestAction a)
    {
        return TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<MResult>>.FromConverter(u =>
        {
            var actionProps = a.Properties;
            // The third item of Properties is the iterations value that is checked here and passed
            // on to execution.
            var iterations = actionProps.Item3;
            // The iterations value is checked before any connector or driver is created, so a
            // rejected value never opens a driver.
            ec.CheckIterations(iterations);
            var validationContext = new WebRequestValidationContext();
            // Parallelism stays 1 unless SendRequestsInParallel is set: false with
            // DegreeOfParallelism 4 gives 1, true gives 4.
            var degOfParallelism = 1;
            if (a.SendRequestsInParallel)
                degOfParallelism = a.DegreeOfParallelism;

            var dcd = a.DataConnectorDefinition;
            var dc = BuildWebLocationConnector(ec, dcd, a.Module.Parameters, a.WebLocationDefinition, (MetaDataset)a.FirstInput);
            var driver = WebRequestDriverBuilder.Build(dc, validationContext, degOfParallelism, ec.RunSessionConfig.CookieContainer);
            return TplPrimitives.tryFinally(
                FSharpFunc<Unit, Ply<MResult>>.FromConverter(v => ExecuteIterateWebRequest(ec, a, iterations, validationContext, driver)),
                DisposeDriver(driver));
        }));
    }

    internal static Ply<MResult> BuildImportResult(
        ImportWebApiAction a,
        WebRequestValidationContext validationContext,
        Field[] fields)
    {
        var warnings = validationContext.GetWarnings();
        // Import results never prepend the input columns.
        return new Ply<MResult>(new MResult(a.NewFields(fields), warnings, Array.Empty<Warning>(), null));
    }

    internal static Task<MResult> RunImportWebApiAction(
        DB ec,
        ImportWebApiAction a)
    {
        return TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<MResult>>.FromConverter(u =>
        {
            var dcd = a.DataConnectorDefinition;
            var dc = BuildWebLocationConnector(ec, dcd, a.Module.Parameters, a.WebLocationDefinition, (MetaDataset)a.FirstInput);
            // The request is built from the action, project and first input before the driver,
            // then handed to the execution step.
            var wrb = WebRequestBuilder.Build(a, ec.Model.Project, (MetaDataset)a.FirstInput);
            var validationContext = new WebRequestValidationContext();
            // The import driver is configured by parsing mode and takes no degree of parallelism.
            var driver = ImportWebApiDriverBuilder.Build(dc, a.ParsingMode, validationContext, ec.RunSessionConfig.CookieContainer);
            return TplPrimitives.tryFinally(
                FSharpFunc<Unit, Ply<MResult>>.FromConverter(v => ExecuteImportWebApi(ec, a, wrb, validationContext, driver)),
                DisposeDriver(driver));
        }));
    }

    /// <summary>
    /// Accepts any object and disposes it only if it implements IDisposable; returning null stands
    /// for F# unit.
    /// </summary>
    private static FSharpFunc<Unit, Unit> DisposeDriver(object driver)
    {
        return FSharpFunc<Unit, Unit>.FromConverter(u =>
        {
            (driver as IDisposable)?.Dispose();
            return null;
        });
    }

    private static Field[] CopyFields(Field[] fields)
    {
        if (fields == null)
        {
            // A null array is rejected instead of producing an empty copy.
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        var copy = new Field[fields.Length];
        Array.Copy(fields, copy, fields.Length);
        return copy;
    }

    /// <summary>
    /// Carries what an iteration needs together; the fields are set once in the constructor and
    /// read through the getters.
    /// </summary>
    internal sealed class IterationState
    {
        internal DB evaluationContext;
        internal WebRequestDriver driver;
        internal Field[][] batches;
        internal WebRequestValidationContext validation;

        internal IterationState(DB evaluationContext, WebRequestDriver driver, Field[][] batches, WebRequestValidationContext validation)
        {
            this.evaluationContext = evaluationContext;
            this.driver = driver;
            this.batches = batches;
            this.validation = validation;
        }

        internal DB Context
        {
            get { return evaluationContext; }
        }

        internal WebRequestDriver Driver
        {
            get { return driver; }
        }

        internal Field[][] Batches
        {
            get { return batches; }
        }

        internal WebRequestValidationContext Validation
        {
            get { return validation; }
        }
    }
}
