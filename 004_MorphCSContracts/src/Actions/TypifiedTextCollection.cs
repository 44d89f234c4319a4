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
  /// A strongly typed collection of TypifiedText objects.
  /// Each TypifiedText object can be configured to be a literal string, a parameter or points to the first value of a table column.
  /// The composite string is the result of all items in the collection concatenated.
  /// </summary>
  public class TypifiedTextCollection : XmlPersistableCollection<TypifiedText>
  {
		public const string DefaultElementName = Strings.Item;

    string elementName = Strings.Item;

    /// <summary>
    /// Default constructor using the Item element name.
    /// </summary>
    public TypifiedTextCollection()
    {
    }

    /// <summary>
    /// Initializes an instance with an optional composite element name.
    /// </summary>
    public TypifiedTextCollection(string elementName = DefaultElementName)
    {
      this.elementName = elementName;
    }

    /// <summary>
    /// Initializes an instance with a sequence of items and an optional composite element name.
    /// </summary>
    public TypifiedTextCollection(IEnumerable<TypifiedText> items, string elementName = DefaultElementName) : this(elementName)
    {
      AddRange(items);
    }

    /// <summary>
    /// The current implementation uses the "Item" element name.
    /// </summary>
    protected override string ElementName { get { return elementName; } }


    /// <summary>
    /// Validates the value of this object, showing all errors in the specified error collection.
    /// </summary>
    public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, ParameterCollection parameters, MetaDataset metaDataset, int maxCount = 0)
    {
      // Every item is validated before the count check, so all item errors and the limit error are
      // collected together.
      foreach (TypifiedText val in this)
        val.ValidateProperties(res, propertyName, isRequired, parameters, metaDataset);

      // A maxCount of 0 or less means no limit. For example, maxCount 3 with 5 items adds one
      // error. propertyName must not be null when the limit is exceeded.
      if ((maxCount > 0) && (Count > maxCount))
        res.AddError(new Error($"{Strings.DefineAtMost}{Count.QuantityString(propertyName.ToLower())}{Strings.InTotalIsAllowed}{maxCount}{Strings.RightBracket}")); 
    }

    /// <summary>
    /// Adds the parameter names used by the TypifiedText objects to the specified collection.
    /// </summary>
    public void CollectParameterNames(List<string> names)
    {
      foreach (TypifiedText val in this)
       if (val.Type == TypifiedTextType.Parameter)
         names.Add(val.Value);
    }

    /// <summary>
    /// Adds the column names used by the TypifiedText objects to the specified collection.
    /// </summary>
    public void CollectColumnNames(List<string> names)
    {
      // Only FirstValue-typed items count as column references here.
      foreach (TypifiedText val in this)
       if (val.Type == TypifiedTextType.FirstValue)
         names.Add(val.Value);
    }


    /// <summary>
    /// Creates a new identically configured instance of this collection.
    /// </summary>
    public TypifiedTextCollection Clone()
    {
      // Items are cloned and the element name is passed on, so the copy shares no item with this
      // collection.
      return new TypifiedTextCollection(this.Select(typiText => typiText.Clone()), elementName);
    }

    /// <summary>
    /// Generates documentation for each item in the collection and appends it to the section.
    /// </summary>
    public void GenerateDocumentation(Step step, bool formatListAsColumn = true)
    {
      // Adds one unordered list per call, even when the collection is empty.
      List list = new List(ListType.Unordered);

      foreach (TypifiedText tText in this)
        list.AddText(tText.ToString(string.Empty, Strings.And1, formatListAsColumn)); 

      step.Items.Add(list);
    }
  }
}
