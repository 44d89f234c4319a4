namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents a polymorphic type of an action that calls a separate program unit.
    /// Like ProcedureCall, ExternalCommandCall, WebRequestCall, etc.
    /// </summary>
    public interface IProgramUnitCaller
    {
        /// <summary>
        /// Implemented by actions that call a separate program unit, which is described by this
        /// definition.
        /// </summary>
        CallableUnitDefinition CallableUnitDefinition { get; set; }
        DependencyKind DependencyKind { get; }
    }
}
