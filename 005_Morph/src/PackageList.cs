/*
 * Keeps an in-memory list of FieldDescriptor2 items loaded from the files in a TableManager's log
 * directory. It also creates new items whose label is unused and whose width, used as a version,
 * is one above the current maximum. The constructor is private, so FromDirectory is the way to
 * build an instance. Add rejects an item whose name, label or width is already present. CreateItem
 * checks only the label and derives the name and width from the list. Nothing here writes or
 * deletes files.
 */
using System.Linq;

// Manages a collection of descriptors read from the files of a directory
internal sealed class PackageList {
    private PackageList(FieldDescriptor2[] sheets) {
        if(sheets == null) {
            throw new ArgumentNullException(StringResolver.Lookup(-1523371746));
        }
        this.sheets = sheets.ToList();
    }
    
    // Returns paths of all descriptor files stored in the directory
    private static string[] GetAllMorphSheetFilesFromDatabaseDir( TableManager  database) {
        if( ! Directory.Exists( database.Source.LogDirectory())) {
            return Array.Empty<string>();
        }
        return Directory.GetFiles( database.Source.LogDirectory(), StringResolver.Lookup(-1523371755));
    }

    /// <summary>
    /// A missing directory gives an empty list rather than an error. Each path is passed through
    /// GetLogFilePath before it is opened. Cancellation is checked once per file, so cancelling
    /// mid-way throws and no list is returned.
    /// </summary>
    public static PackageList FromDirectory( TableManager  database, System.Threading.CancellationToken cancellation) {
        if(database == null) {
            throw new ArgumentNullException(StringResolver.Lookup(-1523371774));
        }
        
        string databaseDir= database.Source.LogDirectory();
        
        var SheetFilePaths = GetAllMorphSheetFilesFromDatabaseDir( database);
        
        // deserialize each descriptor file
        return new PackageList(
            Array.ConvertAll(
                SheetFilePaths,
                filePath => {
                    cancellation.ThrowIfCancellationRequested();
                    return TableDefinitionFile.Open(database.Source.GetLogFilePath(filePath)).CreateDescriptor();
                }));
    }
    
    public string ComputeSignature(System.Threading.CancellationToken cancellation) {
        // All current names are passed, together with a prefix, to NextUniqueNameWithPrefix, and a
        // fixed suffix is appended. The result is the name that CreateItem gives to new items.
        var SheetNames = sheets.ConvertAll( s => {
            cancellation.ThrowIfCancellationRequested();
            return s.GetName();
        }).ToArray();
        
        return  XmlHelpers.NextUniqueNameWithPrefix(SheetNames, StringResolver.Lookup(-1523369241), cancellation) + StringResolver.Lookup(-1523369935);
    }
    
    // Returns a number one greater than the largest one used in the collection
    public int NextVersion(System.Threading.CancellationToken cancellation) {
        // For example, widths 1, 4 and 2 give 5, and an empty list gives 1.
        int m = sheets.Count > 0 ? sheets.Max(s => {
            cancellation.ThrowIfCancellationRequested();
            return s.GetWidth();
        }) : 0;
        return m + 1;
    }
    
    public FieldDescriptor2 CreateItem(string sheetName, System.Threading.CancellationToken cancellation) {
        if(ContainsId(sheetName)) {
            throw new Exception(StringResolver.Lookup(-1523371698) + sheetName + StringResolver.Lookup(-1523371722));
        }
        
        // The name and width come from the current list. Two CreateItem calls with no Add between
        // them therefore return items with the same name and width, and Add would then reject the
        // second.
        return new FieldDescriptor2(
                ComputeSignature(cancellation),
                NextVersion(cancellation),
                sheetName);
    }
    
    public bool ContainsName(string fileName) {
        Morph.CSContracts.Util.StringUtil.EnsureNonEmptyStringArgument(fileName, StringResolver.Lookup(-1523371783));
        return sheets.Exists(s => s.GetName() == fileName);
    }
    
    public bool ContainsId(string sheetName) {
        Morph.CSContracts.Util.StringUtil.EnsureNonEmptyStringArgument(sheetName, StringResolver.Lookup(-1523344419));
        return sheets.Exists(s => s.GetLabel() == sheetName);
    }
    
    public bool ContainsVersion(int id) {
        // Widths start at 1, so zero or a negative id throws instead of returning false.
        if(id <=0) {
            throw new  ArgumentException(StringResolver.Lookup(-1523371803));
        }
        return  sheets.Exists(s => s.GetWidth() == id);
    }
    
    // adds a new descriptor to the collection, performs all necessary checkings
    public void Add(FieldDescriptor2 sheet) {
        // Checks run in the order name, label, width. The first clash throws and leaves the list
        // unchanged.
        if(ContainsName(sheet.GetName())) {
            throw new Exception( StringResolver.Lookup(-1523371817)+ sheet.GetName()+ StringResolver.Lookup(-1523371722));
        }
        if(ContainsId(sheet.GetLabel())) {
            throw new Exception( StringResolver.Lookup(-1523371698)+ sheet.GetLabel()+ StringResolver.Lookup(-1523371722));
        }
        if(ContainsVersion(sheet.GetWidth())) {
            throw new Exception( StringResolver.Lookup(-1523371845)+ sheet.GetWidth()+ StringResolver.Lookup(-1523371722));
        }
        sheets.Add(sheet);
    }
    
    // Removes descriptors from the collection. This method doesn't remove any file.
    public void RemoveByExtension( NonEmptyPair sheet) {
        // Drops every item whose name ends with sheet.Value; if no name matches, nothing is
        // removed.
        sheets.RemoveAll(  s => s.GetName().EndsWith(sheet.Value));
    }
    
    private readonly List<FieldDescriptor2> sheets;
}
