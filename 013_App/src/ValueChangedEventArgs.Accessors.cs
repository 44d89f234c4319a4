/// <summary>
/// The accessors of the fields the constructor sets.
/// </summary>
public sealed partial class ValueChangedEventArgs
{
    public string PropertyName
    {
        get => propertyName;
        set => propertyName = value;
    }

    public object Value
    {
        get => value;
        set => this.value = value;
    }
}
