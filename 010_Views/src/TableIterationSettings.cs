/*
 * Holds the settings for running a callable unit over a table: iteration mode, target name, call
 * parameters, failure handling and an optional lookup table. Module and project come from the
 * assigned Table. Validate and the two Resolve methods pass them to the callable unit definition,
 * together with the module's parameters and the dataset. Table, the callable unit and the
 * parameters must therefore be set before calling them.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

internal sealed class TableIterationSettings
{
    private CallableUnitDefinition callableUnit;
    private IterationMode iterationMode;
    private bool skipNameCheck;
    private CallParameterCollection parameters;
    private IterationFailureOption failureOption;
    private bool usesTable;
    private Table lookupTable;
    private Table table;
    private MetaDataset dataset;
    private string targetName = string.Empty;

    public CallableUnitDefinition GetCallableUnit2()
    {
        return callableUnit;
    }

    public void SetCallableUnit(CallableUnitDefinition value)
    {
        callableUnit = value;
    }

    public IterationMode GetIterationMode()
    {
        return iterationMode;
    }

    public void SetIterationMode(IterationMode value)
    {
        iterationMode = value;
    }

    public bool GetSkipNameCheck()
    {
        return skipNameCheck;
    }

    public void SetSkipNameCheck(bool value)
    {
        skipNameCheck = value;
    }

    public string GetTargetName()
    {
        return targetName;
    }

    public void SetTargetName(string value)
    {
        targetName = value;
    }

    public CallParameterCollection GetParameters()
    {
        return parameters;
    }

    public void SetParameters(CallParameterCollection value)
    {
        parameters = value;
    }

    public IterationFailureOption GetFailureOption()
    {
        return failureOption;
    }

    public void SetFailureOption(IterationFailureOption value)
    {
        failureOption = value;
    }

    public bool GetUsesTable()
    {
        return usesTable;
    }

    public void SetUsesTable(bool value)
    {
        usesTable = value;
    }

    public Table GetLookupTable()
    {
        return lookupTable;
    }

    public void SetLookupTable(Table value)
    {
        lookupTable = value;
    }

    public Table Table
    {
        get { return table; }
        set { table = value; }
    }

    /// <summary>
    /// Null when no Table is set; GetProject follows the same chain.
    /// </summary>
    public Module GetModule()
    {
        return Table?.Module;
    }

    public Project GetProject()
    {
        return GetModule()?.Project;
    }

    public MetaDataset GetDataset()
    {
        return dataset;
    }

    public void SetDataset(MetaDataset value)
    {
        dataset = value;
    }

    public bool IsCalculated()
    {
        return MetaDataset.IsCalculated(GetDataset());
    }

    /// <summary>
    /// Adds each problem to errors instead of stopping. The exception is a missing lookup table,
    /// which returns early and skips the remaining lookup checks.
    /// </summary>
    public void Validate(ErrorCollection errors)
    {
        GetCallableUnit2().ValidateProperties(errors, GetModule(), GetProject(), ResourceStrings.GetString(548625017));

        // Target name is required only when the results are appended, and the check can be skipped with
        // SkipNameCheck.
        if (GetIterationMode() == IterationMode.IterateAndAppendResults && !GetSkipNameCheck())
        {
            ValidationUtil.ValidateRequiredStringProperty(errors, GetTargetName(), ResourceStrings.GetString(548624908), false);
        }

        // Parameters are checked against the module's declared parameters and the dataset.
        GetParameters().ValidateProperties(errors, GetModule().Parameters, GetDataset());

        // The lookup table is checked only when UsesTable is set; otherwise a stored lookup table
        // is ignored.
        if (GetUsesTable())
        {
            if (GetLookupTable() is null)
            {
                errors.AddError(new MissingTableError(ResourceStrings.GetString(548624948)));
                return;
            }

            ValidationUtil.ValidateCyclicalDependency(errors, Table, GetLookupTable());

            // The lookup table must also have a calculated output, otherwise a plain error is
            // added.
            if (!MetaDataset.IsCalculated(GetLookupTable().Output))
            {
                errors.AddError(new Error(ResourceStrings.GetString(548624930)));
            }
        }
    }

    /// <summary>
    /// Both resolvers use the same project, module parameters and dataset that Validate checks
    /// against.
    /// </summary>
    public object ResolveCallableUnit()
    {
        return GetCallableUnit2().GetCallableUnit(GetProject(), GetModule().Parameters, GetDataset());
    }

    public ParameterCollection ResolveParameters()
    {
        return GetCallableUnit2().GetCallableUnitParameters(GetProject(), GetModule().Parameters, GetDataset());
    }
}
