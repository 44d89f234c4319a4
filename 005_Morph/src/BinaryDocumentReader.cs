// Reads a binary document record by record and collects its parts into a model
internal static class BinaryDocumentReader {
  
    /// <summary>
    /// Copies the bytes into a memory stream and works in two passes. LoadDefinitionChunks first
    /// splits the stream into top-level records, then LoadDefinitionData turns them into a
    /// WorkbookModel. The cancellation token is checked before each pass and once per record.
    /// </summary>
    public static WorkbookModel ReadDocument( byte[] bin, CancellationToken cancellation) {
        cancellation.ThrowIfCancellationRequested();
        using var s= new MemoryStream(bin);
        var definitionChunks= LoadDefinitionChunks( s, cancellation);
        return LoadDefinitionData(definitionChunks, cancellation);
    }
    
    /// <summary>
    /// The first record must be a BofRecord whose GetDataType is 5, or this throws. After that,
    /// records are read until one with type code 10 turns up. The first record itself becomes the
    /// first list item.
    /// </summary>
    private static List< BiffRecord> LoadDefinitionChunks(Stream s, CancellationToken cancellation ) {
        cancellation.ThrowIfCancellationRequested();
        var r= new List< BiffRecord>();
        
        var root = BiffRecord.ParseRecord(s);
        // Only the first record's body is read here, so that GetDataType can be checked; the
        // bodies of the other records are read later in LoadDefinitionData.
        root.ReadBody();
        var currentRoot= root;
        if( root is BofRecord && ((BofRecord)root).GetDataType() == 5 ) {
            while( root.GetTypeCode() != 10) {
                cancellation.ThrowIfCancellationRequested();
                // A record with code 60 is not listed itself but is attached to the most recent
                // listed record. For example, the sequence BOF, 133, 60, 60, 24, 10 gives the list
                // BOF, 133, 24, 10, with both 60 records as children of 133.
                if( root.GetTypeCode() == 60) {
                    currentRoot.GetChildren().Add( root);
                } else {
                    r.Add( root);
                    currentRoot= root;
                }
                root= BiffRecord.ParseRecord(s);
            }
            // The terminating type 10 record is kept as the last list item.
            r.Add( root);
        } else {
            throw new Exception(StringResolver.Lookup(-1523372384));
        }
        
        return r;
    }
    
    private static WorkbookModel LoadDefinitionData( List< BiffRecord> chunks, CancellationToken cancellation ) {
        cancellation.ThrowIfCancellationRequested();
        WorkbookModel r= new WorkbookModel();
        r.SetSheets( new List< RecordHeader>());
        r.SetTables( new List< RecordHeader>());
        r.SetFonts( new List< DefinedName>());
        r.SetNamedRanges( new List< DefinedName>());
        r.SetRelationships( new List< FlagsRecord>());

        foreach(var chunk in chunks) {
            cancellation.ThrowIfCancellationRequested();
            // A type 252 record is stored without calling ReadBody. If there are several, each
            // later one replaces the earlier one.
            if( chunk.GetTypeCode() == 252) {
                r.SetSharedStringsPart( chunk as StringTableRecord);
                continue;
            }
            
            chunk.ReadBody();
            ushort type= chunk.GetTypeCode();
            switch(type) {
                case 133: {
                    RecordHeader header= chunk as RecordHeader;
                    r.GetSheets().Add( header);
                    if( header.IsReady()) {
                        r.GetTables().Add( header);
                    }
                    continue;
                }
                case 24: {
                    DefinedName name= chunk as DefinedName;
                    r.GetFonts().Add( name);
                    if( name.GetIsSimple()) {
                        r.GetNamedRanges().Add( name);
                    }
                    continue;
                }
                case 430:
                    r.GetRelationships().Add( chunk as FlagsRecord);
                    continue;
                case 23:
                    // Only one type 23 record is allowed; a second one throws.
                    if( r.GetWorkbook() != null) {
                        throw new Exception(StringResolver.Lookup(-1523372408));
                    }
                    r.SetWorkbook( chunk as ResourceEntryTable);
                    continue;
                default:
                    continue;
            }
        }
        return r;
    }
}
