/*
 * Serves entries of a zip package held as a byte array, either as parsed XML documents or as raw
 * read-only streams. The constructor records the normalised names of the entries, skipping those
 * that end in either of two looked-up suffixes, and the Load and Has methods check this set. Entry
 * paths come from a shared WorkspacePaths instance and go through PrepareEntryRelativePath so they
 * match the recorded names. Each open hands a fresh ZipArchive to a ZipEntryStream, which disposes
 * both the entry stream and that archive, so callers must dispose the returned stream.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Morph.CSContracts.Util;

// Gives read access to the entries of a zip package file.
// The file is read into memory once; each access opens a new archive over that copy.
internal sealed class ZipDocumentStore {
    /// <summary>
    /// The file is opened with FileShare.ReadWrite, so it can be read while another process has it
    /// open for writing. The bytes are captured here, so later changes to the file are not seen. A
    /// file that is not a zip makes the ZipArchive constructor throw.
    /// </summary>
    public ZipDocumentStore( string databaseFilePath) {
        if( ! File.Exists(databaseFilePath)) {
            throw new FileNotFoundException(StringResolver.Lookup(-1523361533) + databaseFilePath);
        }
        
        dbFilePath= databaseFilePath;
        using var f= new FileStream( databaseFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var m= new MemoryStream();
        f.CopyTo(m);

        zipArchiveBytes= m.ToArray();
        using var archive = new ZipArchive( new MemoryStream( zipArchiveBytes), ZipArchiveMode.Read);
        foreach(var e in archive.Entries) {
            var fullName= e.FullName;
            // Entries ending in either suffix are left out of the set, so the Load and
            // HasDefaultEntry methods treat them as absent.
            if( ! fullName.EndsWith(StringResolver.Lookup(-1523344763), StringComparison.Ordinal) &&
                ! fullName.EndsWith(StringResolver.Lookup(-1523361568), StringComparison.Ordinal)
              ) {
                m_filesInDatabase.Add(NixBasedPathUtil.PreparePath(fullName, false, false, false));
            }    
        }
    }
    
    /// <summary>
    /// Shared by all instances; every entry path used in this class is derived from it.
    /// </summary>
    private static readonly WorkspacePaths m_expectedFileNames = WorkspacePaths.CreateEmpty();
    
    
    // The key is a relative entry name as prepared by PrepareEntryRelativePath
    private readonly HashSet<string> m_filesInDatabase= new HashSet<string>();
    
    private string dbFilePath;
    
    /// <summary>
    /// Resolves p against a fixed base using GetFullPath and GetRelativePath, then normalises it
    /// with PreparePath. This gives the same form as the names stored in m_filesInDatabase.
    /// </summary>
    private static string PrepareEntryRelativePath(string p) {
        return NixBasedPathUtil.PreparePath(Path.GetRelativePath( StringResolver.Lookup(-1523345965), Path.GetFullPath(p)), false, false, false);
    }
    
    public XDocument LoadPrimaryDocument() {
        string relativePath = PrepareEntryRelativePath(m_expectedFileNames.ArchiveDirectory());
        // A missing entry throws FileFormatException here, whereas LoadDocumentFor and
        // LoadDocumentAt return null instead.
        if( ! m_filesInDatabase.Contains(relativePath)) {
            throw new FileFormatException(StringResolver.Lookup(-1523361576));
        }
        using var  f = new ZipEntryStream( GetZipArchive(), relativePath);
        return XDocument.Load(f);
    }

    public XDocument LoadSecondaryDocument() {
        string relativePath = PrepareEntryRelativePath(m_expectedFileNames.TempSubdirectory());
        if( ! m_filesInDatabase.Contains(relativePath)) {
            throw new FileFormatException(StringResolver.Lookup(-1523361633));
        }
        using var f= new ZipEntryStream(GetZipArchive(), relativePath);
        return XDocument.Load(f);
    }
    
    internal XDocument LoadDocumentFor( SheetRelation tableId) {
        string entryPath = m_expectedFileNames.GetDataFilePath(tableId);
        entryPath = PrepareEntryRelativePath(entryPath);
        // Null means the package has no entry for this table id.
        if( ! m_filesInDatabase.Contains(entryPath)) {
            return null;
        }
        using var f= new ZipEntryStream( GetZipArchive(), entryPath);
        return XDocument.Load(f);
    }
    
    internal XDocument LoadDocumentAt( string connectionId) {
        string entryPath = m_expectedFileNames.GetCacheFilePath(connectionId);
        entryPath = PrepareEntryRelativePath(entryPath);
        if( ! m_filesInDatabase.Contains(entryPath)) {
            return null;
        }
        using var f= new ZipEntryStream( GetZipArchive(), entryPath);
        return XDocument.Load(f);
    }
    
    internal ZipEntryStream OpenEntry( string elementPath) {
        // Unlike the Load methods, this path is not checked against m_filesInDatabase before the
        // entry is opened.
        string entryPath = m_expectedFileNames.ResolveWorkPath(elementPath);
        entryPath = PrepareEntryRelativePath(entryPath);
        return new ZipEntryStream(GetZipArchive(), entryPath);
    }
    
    internal ZipEntryStream OpenDefaultEntry() {
        // HasDefaultEntry resolves the same path, so callers can test for this entry before
        // opening it.
        string entryPath = m_expectedFileNames.SchemaDirectory();
        entryPath = PrepareEntryRelativePath(entryPath);
        return new ZipEntryStream( GetZipArchive(), entryPath);
    }
    
    private ZipArchive GetZipArchive() {
        // With writable set to false, no archive built over the shared byte array can change it.
        return new ZipArchive( 
            new MemoryStream(zipArchiveBytes, writable: false), 
            ZipArchiveMode.Read
            );
    }

    public sealed class ZipEntryStream : Stream {
        private Stream stream;
        private ZipArchive zipArchive;

        public ZipEntryStream( ZipArchive archive, string entryPath) {
            // The stream takes ownership of the archive, and each stream needs its own archive
            // because Dispose closes it.
            zipArchive = archive; // archive is stored so it is disposed properly
            stream = archive.GetEntry(entryPath)!.Open();
        }
        
        public Stream GetBaseStream()
        {
            return stream;
        }
        
        public override bool CanRead => stream.CanRead;
        public override bool CanSeek => stream.CanSeek;
        public override bool CanWrite => false;
        public override long Length => stream.Length;
        public override long Position { get => stream.Position; set => stream.Position = value; }
        
        /// <summary>
        /// Does nothing, since this stream never writes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void Flush() {}
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int Read( byte[] buffer, int offset, int count) {
            return stream.Read(buffer, offset, count);
        }
        
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) {
            return stream.ReadAsync(buffer, cancellationToken);
        }
        
        public override Task<int> ReadAsync( byte[] buffer, int offset, int count, CancellationToken cancellationToken) {
            return stream.ReadAsync(buffer, offset, count, cancellationToken);
        }
        
        /// <summary>
        /// Seeking is passed to the inner stream, which refuses it when it cannot seek.
        /// </summary>
        public override long Seek( long offset, SeekOrigin origin) {
            return stream.Seek(offset, origin);
        }
        /// <summary>
        /// Length changes and writes throw NotSupportedException, which matches CanWrite being
        /// false.
        /// </summary>
        public override void SetLength( long value) {
            throw new NotSupportedException();
        }
        public override void Write( byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        protected override void Dispose( bool disposing) {
            // The entry stream is disposed before the archive it came from. Both fields are then
            // set to null, so a second Dispose has nothing more to release.
            stream?.Dispose();
            stream = null;
            zipArchive?.Dispose();
            zipArchive = null;
            
            base.Dispose(disposing);
        }
    }
    
    internal bool HasDefaultEntry() {
        // Only the recorded entry names are consulted; nothing is opened.
        string entryPath = m_expectedFileNames.SchemaDirectory();
        entryPath = PrepareEntryRelativePath(entryPath);
        return m_filesInDatabase.Contains(entryPath);
    }
    
    // To be used for reading
    private readonly byte[] zipArchiveBytes;
}
