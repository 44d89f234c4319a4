/*
 * An attribute that marks a class with an action capability code. Because multiple uses are
 * allowed, one class can declare several capabilities, each with its own attribute.
 */
namespace Morph.CSContracts.Capabilities;

/// <summary>
/// Restricted to classes; AllowMultiple lets one class carry one attribute per capability.
/// </summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
public class ActionCapabilityAttribute : global::System.Attribute
{
    private readonly Morph.CSContracts.Capabilities.ActionCapability _capabilityCode;

    public ActionCapabilityAttribute(Morph.CSContracts.Capabilities.ActionCapability capability)
    {
        _capabilityCode = capability;
    }

    /// <summary>
    /// Возможность, предоставляемая классом.
    /// </summary>
    public Morph.CSContracts.Capabilities.ActionCapability CapabilityCode => _capabilityCode;
}
