using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Properties;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors;

/// <summary>
/// Describes a failure while calling a sub-module location with a set of parameter overrides.
/// ToString adds the called location's description to the base error text and, when there are
/// overrides, the list of those that match a default parameter.
/// </summary>
public class CallError : Error
{
    #region Constructor

    public CallError(
        string message,
        Location location,
        ModuleLocation subModuleLocation,
        ParameterCollection overriddenParameters,
        ParameterCollection defaultParameters)
        : base(message, location)
    {
        // Sets the location again after the base constructor has received it.
        Location = location;
        CalledLocation = subModuleLocation;
        OverriddenParameters = overriddenParameters;
        DefaultParameters = defaultParameters;
    }

    #endregion Constructor

    #region Properties

    public ModuleLocation CalledLocation { get; }
    public ParameterCollection OverriddenParameters { get; set; }
    public ParameterCollection DefaultParameters { get; }
    /// <summary>
    /// True only when the override collection is not null and holds at least one entry.
    /// </summary>
    public bool HasParameters => !OverriddenParameters.IsListNullOrEmpty();

    #endregion Properties

    #region ToString

    public override string ToString()
    {
        string result = base.ToString();

        result += String.Format(
            Localize(nameof(Resources.InvokingStage)),
            CalledLocation.Description);

        // Without overrides, the text ends after the invoking-stage line.
        if (HasParameters)
        {
            result += String.Format(
                Localize(nameof(Resources.UsingParametersOverride)),
                ParametersToString());
        }

        return result;
    }

    /// <summary>
    /// Lists only overrides whose name appears in DefaultParameters, or every override
    /// when that is null. Entries are joined with ", ".
    /// </summary>
    private string ParametersToString()
    {
        if (!OverriddenParameters.IsListNullOrEmpty())
        {
            return Util.StringUtil.JoinStringList(
                OverriddenParameters
                    .Where(b => DefaultParameters == null
                                || DefaultParameters.KeyExists(b.Name))
                    .Select(b => b.NameAndValue.ToString()),
                ", ");
        }

        return string.Empty;
    }

    #endregion ToString
}
