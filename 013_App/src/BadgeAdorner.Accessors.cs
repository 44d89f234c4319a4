/// <summary>
/// The accessors of the opacity and focus fields the constructor sets and OnRender reads.
/// </summary>
internal sealed partial class BadgeAdorner
{
	public double GetActiveOpacity() => activeOpacity;

	public void SetActiveOpacity(double value) => activeOpacity = value;

	public double GetInactiveOpacity() => inactiveOpacity;

	public void SetInactiveOpacity(double value) => inactiveOpacity = value;

	public bool HasDashedFocus() => hasDashedFocus;

	public void SetHasDashedFocus(bool value) => hasDashedFocus = value;
}
