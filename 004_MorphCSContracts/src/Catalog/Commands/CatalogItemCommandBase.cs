/*
 * Holds the settings shared by every catalog item command: identity, owner codes, target,
 * parameters, action, prompt and reload flags, and timestamps. Each subclass supplies a TypeName
 * and overrides Clone, usually by calling the generic Clone<TCommand>, which copies settings into
 * a new instance of the concrete type. UsesColumn looks through the parameters to see whether any
 * of them refer to a column.
 */
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog.Commands;

/// <summary>
///     Base class that defines a Catalog Item Command.
/// </summary>
public abstract class CatalogItemCommandBase
{
    /// <summary>
    /// Each new instance, clones included, gets a fresh Guid here unless Id is set afterwards.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private string? _entityTypeCode;
    private Guid? _parentDirId;
    private string _name = string.Empty;
    private CatalogItemCommandTargetDefinition _target = new();
    private CommandParameterCollection _parameters = new();
    private CatalogItemCommandActionType _action;
    private string? _unknownActionCode;
    private bool _reloadOnCompletion;
    private bool _alwaysPromptForParameters;
    private DateTime? _createdUtc;
    private DateTime? _updatedUtc;

    protected CatalogItemCommandBase()
    {
    }

    public Guid Id
    {
        get => _id;
        set => _id = value;
    }

    public string? EntityTypeCode
    {
        get => _entityTypeCode;
        set => _entityTypeCode = value;
    }

    public Guid? ParentDirId
    {
        get => _parentDirId;
        set => _parentDirId = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public CatalogItemCommandTargetDefinition Target
    {
        get => _target;
        set => _target = value;
    }

    public CommandParameterCollection Parameters
    {
        get => _parameters;
        set => _parameters = value;
    }

    public CatalogItemCommandActionType Action
    {
        get => _action;
        set => _action = value;
    }

    public string? UnknownActionCode
    {
        get => _unknownActionCode;
        set => _unknownActionCode = value;
    }

    public bool ReloadOnCompletion
    {
        get => _reloadOnCompletion;
        set => _reloadOnCompletion = value;
    }

    public bool AlwaysPromptForParameters
    {
        get => _alwaysPromptForParameters;
        set => _alwaysPromptForParameters = value;
    }

    public DateTime? CreatedUTC
    {
        get => _createdUtc;
        set => _createdUtc = value;
    }

    public DateTime? UpdatedUTC
    {
        get => _updatedUtc;
        set => _updatedUtc = value;
    }

    public abstract string TypeName { get; }

    /// <summary>
    ///     Clones the current instance to produce a new instance.
    /// </summary>
    public abstract CatalogItemCommandBase Clone();

    /// <summary>
    ///     Clones the command to the specified type.
    /// </summary>
    public TCommand Clone<TCommand>() where TCommand : CatalogItemCommandBase, new()
    {
        // The new() constraint is why every subclass has a public parameterless constructor. Id,
        // EntityTypeCode and ParentDirId are left out of the initializer, so the clone keeps its
        // own new Guid and null codes. Target and Parameters are given their own Clone results
        // rather than the original references.
        var clone = new TCommand
        {
            Target = Target.Clone(),
            Action = Action,
            UnknownActionCode = UnknownActionCode,
            Name = Name,
            Parameters = Parameters.Clone(),
            ReloadOnCompletion = ReloadOnCompletion,
            AlwaysPromptForParameters = AlwaysPromptForParameters,
            CreatedUTC = CreatedUTC,
            UpdatedUTC = UpdatedUTC
        };

        return clone;
    }

    /// <summary>
    ///     Determines whether the command uses the specified column in any of its settings.
    /// </summary>
    public bool UsesColumn(string columnName)
    {
        // The null-or-empty check comes first, so a command without parameters returns false
        // without a per-parameter query. Any stops at the first parameter that reports the column.
        return !CollectionUtil.IsListNullOrEmpty(Parameters) && Parameters.Any(p => p.UsesColumn(columnName));
    }
}
