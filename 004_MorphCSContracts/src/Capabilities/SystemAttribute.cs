namespace Morph.CSContracts.Capabilities;

/// <summary>
/// The systems an action or data connector works with (Include, the default) or does not work with (Exclude).
/// Repeatable, so read it with GetCustomAttributes.
/// </summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
public class SystemAttribute : global::System.Attribute
{
    private readonly KnownSystem[] systs;
    private readonly SystemAttributeMode mode;

    public SystemAttribute(params KnownSystem[] systems)
    {
        systs = systems;
        mode = SystemAttributeMode.Include;
    }

    public SystemAttribute(SystemAttributeMode mode, params KnownSystem[] systems)
    {
        systs = systems;
        this.mode = mode;
    }

    public KnownSystem[] Systems
    {
        get { return systs; }
    }

    public SystemAttributeMode Mode
    {
        get { return mode; }
    }
}
