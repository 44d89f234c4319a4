/*
 * Sends a deduplicate action to the data service, comparing all columns when CompareAllColumns is
 * set and otherwise only the action's column names. The dataset is the first item of the action's
 * Properties tuple, and the context's cancellation token is passed along.
 */
using System.Threading;

internal static class DeduplicateHandler
{
    internal static Morph.FSContracts.Field[] DeduplicateFields(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.DeduplicateAction action)
    {
        var properties = action.Properties;
        Morph.FSContracts.Dataset dataset = properties.Item1;

        CancellationToken cancellation = context.CancellationToken;

        if (action.CompareAllColumns)
        {
            return Morph.DataServices.Deduplicate.AllColumns(cancellation, dataset);
        }
        else
        {
            Morph.FSContracts.Field[] fields;
            Morph.CSContracts.StringCollection columnNames = action.ColumnNames;
            fields = Morph.DataServices.Deduplicate.SelectedColumns(cancellation, dataset, columnNames);
            // Only this branch passes the service result through the action's InvolvedFields with
            // its column names; the all-columns result is returned unchanged.
            return action.InvolvedFields(action.ColumnNames, fields);
        }
    }
}
