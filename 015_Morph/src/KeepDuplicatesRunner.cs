/*
 * Runs the keep-duplicates data service on the dataset held in a KeepDuplicatesAction's properties
 * and returns the resulting fields, passing along the evaluation context's cancellation token.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

internal static class KeepDuplicatesRunner
{
    internal static Field[] ExecuteKeepDuplicates(EvaluationContext context, KeepDuplicatesAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        Dataset dataset = properties.Item1;
        System.Threading.CancellationToken cancellationToken = context.CancellationToken;
        KeepDuplicateFields compareFields;
        if (action.CompareAllColumns)
        {
            compareFields = KeepDuplicateFields.All;
        }
        else
        {
            Field[] fields = dataset.Fields;
            StringCollection columnNames = action.ColumnNames;
            // When not all columns are compared, the action's column names are matched against the
            // dataset's fields through TrySelectFields, and only those fields are compared.
            compareFields = KeepDuplicateFields.NewSpecific(DatasetModule.TrySelectFields(columnNames, fields));
        }
        return Morph.DataServices.KeepDuplicates.execute(cancellationToken, compareFields, dataset);
    }
}
