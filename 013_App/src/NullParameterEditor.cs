/// <summary>
/// An empty sealed CommandBase subclass that declares no members of its own.
/// </summary>
internal sealed class NullParameterEditor : CommandBase
{
}
