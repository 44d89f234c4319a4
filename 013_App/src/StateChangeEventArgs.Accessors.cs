/// <summary>
/// The accessors of the fields the constructors set.
/// </summary>
public sealed partial class StateChangeEventArgs
{
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public bool IsActive
    {
        get => _isActive;
        set => _isActive = value;
    }
}
