internal sealed class SourceToken {
    /// <summary>
    /// Only the ODBC-style kind is accepted; the name check runs before the kind check.
    /// </summary>
    public SourceToken( string name, int id, DataSourceType type, uint lastModifiedAt) {
        m_name= name ?? throw new System.ArgumentNullException(StringResolver.Lookup(-1523372897));
        m_id= id;
        dataSourceType= type;
        if(type != DataSourceType.ODBCStyle) {
            throw new Exception(StringResolver.Lookup(-1523372910));
        }
        
        SetLastModificationTimeUtcAsPosix(lastModifiedAt);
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
    /// Returns the stored modification time, a POSIX UTC value in seconds, under this name.
    /// </summary>
    public uint GetFlags() {
        return m_lastModifiedAt;
    }

    void SetLastModificationTimeUtcAsPosix( uint lastModifiedAt) {
        m_lastModifiedAt= lastModifiedAt;
    }


    private readonly string m_name;
    private readonly int m_id;
    private readonly DataSourceType dataSourceType;
    private uint m_lastModifiedAt;
}
