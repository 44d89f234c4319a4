// The Invoke bodies of the closures declared in GoogleAnalyticsImport.cs.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Analytics;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class GoogleAnalyticsImport
{
    /// <summary>
    /// Reads the report through the driver of the connector's ServiceVersion (as GoogleAnalyticsAggregator picks it):
    /// Universal Analytics reads the connector's view, GA4 its property.
    /// </summary>
    internal static async Task<Field[]> LoadFields(GoogleAnalyticsDataConnector connector, DateTime start, DateTime end, string[] metrics, string[] dimensions, CancellationToken token)
    {
        switch (connector.ServiceVersion)
        {
            case GoogleAnalyticsServiceVersion.UniversalAnalyticsV3:
                using (var driver = new GoogleUniversalAnalyticsDriver(connector))
                {
                    return await driver.GetData(connector.ViewId, start, end, metrics, dimensions, token);
                }
            case GoogleAnalyticsServiceVersion.AnalyticsV4:
                using (var driver = new GoogleAnalyticsV4Driver(connector))
                {
                    return await driver.GetData(connector.PropertyId, start, end, metrics, dimensions, token);
                }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    partial class ImportRunClosure
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            var connector = context.RequireConnector<GoogleAnalyticsDataConnector>(importAction);
            var parameters = importAction.Module.Parameters;
            DateTime start = importAction.StartDate.GetDateValue(parameters, importAction.FirstInput).Value;
            DateTime end = importAction.EndDate.GetDateValue(parameters, importAction.FirstInput).Value;
            TaskAwaiter<Field[]> awaiter = LoadFields(connector, start, end, importAction.Metrics.ToArray(), importAction.Dimensions.ToArray(), context.CancellationToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new ImportAwaitState(importAction, awaiter));
        }
    }

    partial class ImportAwaitState
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return ToPlyResult(importAction, awaiter.GetResult());
        }
    }
}
