namespace Morph.CSContracts.DataConnectors.Capsules;

public sealed partial class RouteBuilder< TConnector, TCapsule >
{
	/// <summary>True when the declaration opted into mutable capsule state (<see cref="CapsuleHasMutableState"/>).</summary>
	public bool HasMutableState() => this.hasCapsuleMutableState_;
}
