/// <summary>
/// Holds a name, an integer position, a DataSourceType and a stream offset. The constructor throws
/// if the name is null, and also if the type is anything other than DataSourceType.ODBCStyle, so
/// every instance carries that type. The offset is set once, through the private SetStreamOffset.
/// </summary>
internal sealed class SourceToken {
    public SourceToken( string name, int id, DataSourceType type, uint streamOffset) {
        m_name= name ?? throw new System.ArgumentNullException(StringResolver.Lookup(-1523372897));
        m_id= id;
        dataSourceType= type;
        if(type != DataSourceType.ODBCStyle) {
            throw new Exception(StringResolver.Lookup(-1523372910));
        }
        
        SetStreamOffset(streamOffset);
    }
    
    public string GetText() {
        return m_name;
    }
    
    public int GetPosition() {
        return m_id;
    }
    
    public DataSourceType GetKind() {
        return dataSourceType;
    }
    
    /// <summary>
    /// Returns the stream position of the sheet's BOF record, where its records start.
    /// </summary>
    public uint GetStreamOffset() {
        return m_streamOffset;
    }

    void SetStreamOffset( uint streamOffset) {
        m_streamOffset= streamOffset;
    }


    private readonly string m_name;
    private readonly int m_id;
    private readonly DataSourceType dataSourceType;
    private uint m_streamOffset;
}
