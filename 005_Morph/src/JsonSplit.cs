/*
 * Builds a map from XML element and attribute paths to node kinds and wraps it in SchemaMap.
 * XmlSchemaBuilder walks the elements depth first. An element path becomes Array when its parent
 * holds two or more siblings of that name, and Root otherwise, while each attribute path becomes
 * Attribute. A path given two incompatible kinds raises an error. Elements whose default namespace
 * differs from the document root's are not classified but collected, and ToResult makes that
 * collection the SchemaMap's array paths. SchemaMap then serves key lists and checks that
 * requested paths exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Xml;
using Morph.CSContracts.Exceptions;

internal sealed class SchemaMap : Dictionary<string, SheetEntry>
{
    /// <summary>
    /// Starts as an empty array, so GetForeignPaths does not return null for a map built with the
    /// parameterless constructor.
    /// </summary>
    private ICollection<string> _arrayPathsToSplit = new string[0];

    public SchemaMap()
    {
    }

    public SchemaMap(Dictionary<string, SheetEntry> data, ICollection<string> arrayPaths)
        : base(data)
    {
        //arrayPaths cannot be null
        if (arrayPaths == null)
        {
            throw new ArgumentNullException(nameof(arrayPaths));
        }
        SetArrayPathsForSplit(arrayPaths);
    }

    public ICollection<string> GetForeignPaths()
    {
        return _arrayPathsToSplit;
    }

    private void SetArrayPathsForSplit(ICollection<string> paths)
    {
        _arrayPathsToSplit = paths;
    }

    public List<string> GetKeys()
    {
        return this.Select(p => p.Key).ToList();
    }

    public List<string> GetNamespacedKeys()
    {
        return this.Where(p => p.Value.IsVisible).Select(p => p.Key).ToList();
    }

    public Dictionary<string, SheetEntry> AsDictionary()
    {
        return this;
    }

    public bool IsEmpty()
    {
        return this.Count == 0;
    }

    /// <summary>
    /// Throws when any requested path is not a key, listing every missing path in quotes with a
    /// singular or plural message. Except collapses duplicates in the input, and an empty input
    /// passes.
    /// </summary>
    public void ValidateKeys(ICollection<string> jsonArrayPaths)
    {
        var paths = jsonArrayPaths.Except(Keys);
        if (paths.Any())
        {
            string pathsString = string.Join(", ", paths.Select(StringUtil.InDoubleQuotes));
            if (paths.Count() == 1)
            {
                throw new Exception(string.Format("JSON path {0} is not found in the current json", pathsString));
            }
            else
            {
                throw new Exception(string.Format("JSON paths {0} are not found in the current json", pathsString));
            }
        }
    }
}

internal sealed class XmlSchemaBuilder
{
    private bool _includeRoot;
    private ICollection<string> _arrayPaths;
    private Dictionary<string, SheetEntry> _pathToStructureTypeDictionary;
    /// <summary>
    /// Holds the paths of elements skipped for having a different default namespace; ToResult
    /// passes them to SchemaMap as its array paths.
    /// </summary>
    private HashSet<string> _namesUsed = new HashSet<string>();
    public XmlSchemaBuilder(bool includeRoot, ICollection<string> arrayPaths)
    {
        _includeRoot = includeRoot;
        _arrayPaths = arrayPaths;
        _pathToStructureTypeDictionary = new Dictionary<string, SheetEntry>();
    }

    /// <summary>
    /// Process must run before ToResult, since the map is filled only while the elements are
    /// walked.
    /// </summary>
    public static SchemaMap Build(IEnumerable<XElement> query, bool includeRoot, ICollection<string> arrayPaths)
    {
        var processor = new XmlSchemaBuilder(includeRoot, arrayPaths);
        processor.Process(query);
        return processor.ToResult();
    }

    public void Process(IEnumerable<XElement> elements)
    {
        try
        {
            ProcessQueryElements(elements, null);
        }
        catch (InvalidOperationException ex)
        {
            throw new SystemFailureException("conversion object is null or empty to be used for table conversion!", ex);
        }
    }

    public SchemaMap ToResult()
    {
        return new SchemaMap(_pathToStructureTypeDictionary, _namesUsed);
    }

    private void ProcessQueryElements(IEnumerable<XElement> elements, string parentElementPath)
    {
        foreach (var el in elements)
        {
            var hierarchy = XmlUtils.GetElementPath(XmlUtils.GetElementNameWithPrefix(el), parentElementPath);
            var reservedNamespace = el.GetDefaultNamespace();
            // Reading Document.Root requires each element to belong to an XDocument.
            var defaultNamespace = el.Document.Root.GetDefaultNamespace();

            if (reservedNamespace != defaultNamespace)
            {
                _namesUsed.Add(hierarchy);
                continue;
            }
            
            // Top-level elements get an empty current root, so their children are walked with an
            // empty parent path; from the second level on, each element's own path becomes the
            // prefix, followed by a dot.
            string currentRoot = (parentElementPath == null ? string.Empty : hierarchy);
            string nextParent = (currentRoot == string.Empty ? string.Empty : currentRoot + ".");
            // Array is set before the Root check, so a repeated element never becomes Root. A path
            // first seen alone and later repeated under another parent has its Root entry switched
            // to Array. Example: in <r><i/><i/></r> the first i marks its path Array, and the
            // second i changes nothing.
            if (!ExsitsArrayStructureType(hierarchy) && el.Parent != null && el.Parent.Elements(el.Name).Skip(1).Any())
            {
                SetJsonPathTypeOfArray(hierarchy); //process this so to view as array
            }

            if (!ExistsInResult(hierarchy))
            {
                SetStrucureTypeTable(hierarchy);
            }

            ProcessElementAttributes(el, nextParent);

            if (el.HasElements)
            {
                ProcessQueryElements(el.Elements(), currentRoot);
            }
        }
    }

    private void ProcessElementAttributes(XElement element, string prefix)
    {
        foreach (var att in element.Attributes())
        {
            // An attribute path is the element prefix, then the values delimiter, then the
            // prefixed attribute name.
            var attPath = prefix + XmlUtils.valuesNameSpaceDelimiter + XmlUtils.GetAttributeNameWithPrefix(att);
            DeclareStructureTypeAttribute(attPath);
        }
    }

    private void DeleteChildrenNodeOfParent(string parentHierarchy)
    {
        var keysToDelete = _pathToStructureTypeDictionary.Keys.Where(k => k.StartsWith(parentHierarchy) && !k.Equals(parentHierarchy)).ToList();
        foreach (var k in keysToDelete.ToList())
        {
            _pathToStructureTypeDictionary.Remove(k);
        }
    }

    private bool ExistsInResult(string hierarchy)
    {
        return _pathToStructureTypeDictionary.ContainsKey(hierarchy);
    }

    private bool ExsitsArrayStructureType(string hierarchy)
    {
        return _pathToStructureTypeDictionary.ContainsKey(hierarchy) && _pathToStructureTypeDictionary[hierarchy].Reference == NodeKind.Array;
    }

    private bool ExistsTableStructure(string hierarchy)
    {
        return _pathToStructureTypeDictionary.ContainsKey(hierarchy) && _pathToStructureTypeDictionary[hierarchy].Reference == NodeKind.Root;
    }

    private bool ExistsAttributeStructureType(string hierarchy)
    {
        return _pathToStructureTypeDictionary.ContainsKey(hierarchy) && _pathToStructureTypeDictionary[hierarchy].Reference == NodeKind.Attribute;
    }

    private void SetStructureType(string name, NodeKind type)
    {
        if (_pathToStructureTypeDictionary.ContainsKey(name))
        {
            _pathToStructureTypeDictionary[name].Reference = type;
        }
        else
        {
            // A new entry gets the include-root flag, or, when that is off, whether the path is
            // among the constructor's array paths; an existing entry keeps its flag and only
            // changes kind.
            _pathToStructureTypeDictionary[name] = new SheetEntry(name, type, _includeRoot || _arrayPaths.Contains(name));
        }
    }

    private void SetJsonPathTypeOfArray(string name)
    {
        if (ExistsAttributeStructureType(name))
        {
            // A path already recorded as an attribute cannot become an array.
            throw new InvalidOperationException("Conflicting node types in XML structure");
        }
        SetStructureType(name, NodeKind.Array);
    }

    private void SetStrucureTypeTable(string name)
    {
        if (ExistsAttributeStructureType(name) || ExistsTableStructure(name))
        {
            throw new InvalidOperationException("Conflicting node types in XML structure");
        }
        SetStructureType(name, NodeKind.Root);
    }

    private void DeclareStructureTypeAttribute(string name)
    {
        if (ExsitsArrayStructureType(name) || ExistsTableStructure(name))
        {
            throw new InvalidOperationException("Conflicting node types in XML structure");
        }
        SetStructureType(name, NodeKind.Attribute);
    }
}
