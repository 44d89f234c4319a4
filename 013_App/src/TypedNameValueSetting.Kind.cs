internal sealed partial class TypedNameValueSetting
{
    public ValueKind GetKind() => valueKind;

    public void SetKind(ValueKind kind) => valueKind = kind;
}
