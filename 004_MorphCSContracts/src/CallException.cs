/*
 * An exception that reports a failed module call. It keeps the errors, the module location and two
 * parameter collections, one of default parameters and one of overridden parameters. The
 * constructor copies the errors into an array and builds both collections from the given
 * sequences. It also takes the project path and the module name from the location so callers can
 * read them directly.
 */
namespace Morph.CSContracts;

public class CallException : global::System.Exception
{
    private readonly Morph.CSContracts.Errors.Error[] _errors;

    /// <summary>
    /// Путь к проекту модуля, вызвавшего исключение.
    /// </summary>
    private readonly string _subProjectPath;

    /// <summary>
    /// Наименование модуля, вызвавшего исключение.
    /// </summary>
    private readonly string _moduleName;

    private readonly Morph.CSContracts.Locations.ModuleLocation _location;

    private readonly Morph.CSContracts.Parameters.ParameterCollection _defaultParameters;

    private readonly Morph.CSContracts.Parameters.ParameterCollection _overriddenParameters;

    public CallException(
        string message,
        global::System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Error> errors,
        Morph.CSContracts.Locations.ModuleLocation location,
        global::System.Collections.Generic.IEnumerable<Morph.CSContracts.Parameters.ParameterBase> overriddenParameters,
        global::System.Collections.Generic.IEnumerable<Morph.CSContracts.Parameters.ParameterBase> defaultParameters
    ) : base(message)
    {
        // A null error list is rejected before any field is set; an empty list is accepted and
        // gives an empty Errors array.
        if (errors == null)
        {
            throw new global::System.ArgumentNullException("errors");
        }

        // ToArray runs the sequence once and stores a copy, so later changes to the source or a
        // lazy query do not change Errors.
        _errors = global::System.Linq.Enumerable.ToArray(errors);
        _location = location;
        _defaultParameters = new Morph.CSContracts.Parameters.ParameterCollection(defaultParameters);
        // Both values are read from the location once, here, so SubProjectPath and ModuleName keep
        // what the location held when the exception was built.
        _subProjectPath = location.ProjectPath;
        _moduleName = location.ModuleName;
        _overriddenParameters = new Morph.CSContracts.Parameters.ParameterCollection(overriddenParameters);

    }

    /// <summary>
    /// Returns the stored array itself, so a caller that writes to its elements changes what every
    /// other reader of this exception sees.
    /// </summary>
    public Morph.CSContracts.Errors.Error[] Errors => _errors;

    public string SubProjectPath => _subProjectPath;

    public string ModuleName => _moduleName;

    public Morph.CSContracts.Locations.ModuleLocation Location => _location;

    public Morph.CSContracts.Parameters.ParameterCollection DefaultParameters => _defaultParameters;

    public Morph.CSContracts.Parameters.ParameterCollection OverriddenParameters => _overriddenParameters;
}
