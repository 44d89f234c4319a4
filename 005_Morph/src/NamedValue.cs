/// <summary>
/// Immutable holder that pairs a remote name and a local name with an IRange. GetName returns the
/// remote name, GetValue the local name and GetOwner the IRange.
/// </summary>
internal sealed class NamedValue {
    public NamedValue( string remoteName, string localName, IRange accessMode) {
        m_remoteName= remoteName;
        m_localName= localName;
        this.accessMode= accessMode;
    }
    
    public string GetName() {
        return m_remoteName;
    }
    
    public string GetValue() {
        return m_localName;
    }
    
    public IRange GetOwner() {
        return accessMode;
    }
    
    private readonly string m_remoteName;
    private readonly string m_localName;
    private readonly IRange accessMode;
}
