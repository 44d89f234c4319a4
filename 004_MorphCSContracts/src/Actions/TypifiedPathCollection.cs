using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// A strongly typed collection of TypifiedPath objects.
  /// It serializes as a sequence of Item objects.
  /// </summary>
  public class TypifiedPathCollection : XmlPersistableCollection<TypifiedPath>
  {
		public const string DefaultElementName = Strings.Item;

    string elementName = Strings.Item;

    /// <summary>
    /// Default constructor using the Item element name.
    /// </summary>
    public TypifiedPathCollection()
    {
    }

    /// <summary>
    /// Initializes an instance with an optional composite element name.
    /// </summary>
    public TypifiedPathCollection(string elementName = DefaultElementName)
    {
      // The element name is kept so Save, Read and Clone use the same name for every item.
      this.elementName = elementName;
    }

    /// <summary>
    /// Initializes an instance with a sequence of items and an optional composite element name.
    /// </summary>
    public TypifiedPathCollection(IEnumerable<TypifiedPath> items, string elementName = DefaultElementName) : this(elementName)
    {
      AddRange(items);
    }

    /// <summary>
    /// The current implementation uses the "Item" element name.
    /// </summary>
    protected override string ElementName { get { return elementName; } }


    public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, Project proj, ParameterCollection parameters, MetaDataset metaDataset)
    {
      // Passes true for acceptPathFromMetaDataset, so MetaDataset-typed paths are accepted inside
      // a collection.
      foreach (TypifiedPath typifiedPath in this)
        typifiedPath.ValidateProperties(res, propertyName, isRequired, proj, parameters, metaDataset, true);
    }

    /// <summary>
    /// Adds the parameter names used by the TypifiedPath objects to the specified collection.
    /// </summary>
    public void CollectParameterNames(List<string> names)
    {
      // Only Parameter-typed items are added. Names are appended to the caller's list without
      // removing duplicates.
      foreach (TypifiedPath val in this)
       if (val.Type == TypifiedPathType.Parameter)
         names.Add(val.Value);
    }

    /// <summary>
    /// Adds the column names used by the TypifiedPath objects to the specified collection.
    /// </summary>
    public void CollectColumnNames(List<string> names)
    {
      // Only FirstValue-typed items count as column references here.
      foreach (TypifiedPath val in this)
       if (val.Type == TypifiedPathType.FirstValue)
         names.Add(val.Value);
    }


    /// <summary>
    /// Creates a new identically configured instance of this collection.
    /// </summary>
    public TypifiedPathCollection Clone()
    {
      // Items are cloned one by one and the element name is passed on, so the copy shares no item
      // and serializes identically.
      return new TypifiedPathCollection(this.Select(tPath => tPath.Clone()), elementName);
    }

    /// <summary>
    /// Generates a short text description of all items in this collection.
    /// </summary>
    public IEnumerable<string> ToStrings()
    {
      // Deferred LINQ sequence: it reflects the collection as it is when enumerated, not when this
      // is called.
      return this.Select(tPath => tPath.ToString());
    }
  }
}
