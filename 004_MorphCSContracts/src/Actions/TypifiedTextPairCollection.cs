using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// A strongly typed collection of TypifiedTextPair objects, each containing two TypifiedText objects.
  /// Each TypifiedText object can be configured to be a literal string, a parameter or points to the first value of a table column.
  /// The composite string is the result of all items in the collection concatenated.
  /// </summary>
  public class TypifiedTextPairCollection : XmlPersistableCollection<TypifiedTextPair>
  {
		public const string DefaultElementName = Strings.Item;
		
    string attributeName1 = TypifiedTextPair.DefaultAttributeName1;
    string attributeName2 = TypifiedTextPair.DefaultAttributeName2;
    string displayNameSeparator = TypifiedTextPair.DefaultDisplayNameSeparator;
    string elementName = Strings.Item;

    /// <summary>
    /// Default constructor using the Item element name.
    /// </summary>
    public TypifiedTextPairCollection(string elementName = DefaultElementName, string attributeName1 = TypifiedTextPair.DefaultAttributeName1, string attributeName2 = TypifiedTextPair.DefaultAttributeName2, string displayNameSeparator = TypifiedTextPair.DefaultDisplayNameSeparator)
    {
      // These names are applied to every pair added later, so all items share one naming scheme.
      this.elementName = elementName;
      this.attributeName1 = attributeName1;
      this.attributeName2 = attributeName2;
      this.displayNameSeparator = displayNameSeparator;
    }

    /// <summary>
    /// Initializes an instance with a sequence of items and an optional composite element name.
    /// </summary>
    public TypifiedTextPairCollection(IEnumerable<TypifiedTextPair> items, string elementName = DefaultElementName, string attributeName1 = TypifiedTextPair.DefaultAttributeName1, string attributeName2 = TypifiedTextPair.DefaultAttributeName2, string displayNameSeparator = TypifiedTextPair.DefaultDisplayNameSeparator) : this(elementName, attributeName1, attributeName2, displayNameSeparator)
    {
      AddRange(items);
    }

    /// <summary>
    /// The current implementation uses the "Item" element name.
    /// </summary>
    protected override string ElementName { get { return elementName; } }

    /// <summary>
    /// Initializes new items added to this collection with attribute names.
    /// </summary>
    protected override void InsertItem(int index, TypifiedTextPair item)
    {
      // Overwrites whatever names the added pair already had, so items passed to the constructor
      // or to Clone take this collection's names. The pair itself is changed, not a copy.
      item.AttributeName1 = attributeName1;
      item.AttributeName2 = attributeName2;
      item.DisplayNameSeparator = displayNameSeparator;
      
      base.InsertItem(index, item);
    }
    
    public override void Read(XElement data)
    {
      // Clearing first makes Read replace the contents instead of appending. Null data leaves the
      // collection empty.
      Clear();
      
      if (data != null)
        foreach (XElement itemElement in data.Elements(XmlConvert.EncodeLocalName(elementName)))
        {
          // The pair is built with this collection's names before Read, because Read finds its
          // child elements by those names.
          TypifiedTextPair item = new TypifiedTextPair(attributeName1, attributeName2, displayNameSeparator);
          
          item.Read(itemElement);
          Add(item);
        }
    }

    /// <summary>
    /// Validates the values of this object and shows errors in the collection
    /// </summary>
    public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset, string propertyName1, string propertyName2)
    {
      foreach (TypifiedTextPair tText in this)
        tText.ValidateProperties(res, parameters, metaDataset, propertyName1, propertyName2);
    }
    
    /// <summary>
    /// Adds the parameter names used by the TypifiedTextPair objects to the specified collection.
    /// </summary>
    public void CollectParameterNames(List<string> names)
    {
      foreach (TypifiedTextPair val in this)
      {
        // Both items of each pair are checked independently, so one pair can add two names.
        if (val.Item1.Type == TypifiedTextType.Parameter)
          names.Add(val.Item1.Value);

        if (val.Item2.Type == TypifiedTextType.Parameter)
          names.Add(val.Item2.Value);
      }
    }

    /// <summary>
    /// Adds the column names used by the TypifiedTextPair objects to the specified collection.
    /// </summary>
    public void CollectColumnNames(List<string> names)
    {
      foreach (TypifiedTextPair val in this)
      {
        // Unlike TypifiedTextCollection, List-typed items also count as column references here.
        if (HelperUtil.IsOneOf(val.Item1.Type, TypifiedTextType.List, TypifiedTextType.FirstValue))
          names.Add(val.Item1.Value);

        if (HelperUtil.IsOneOf(val.Item2.Type, TypifiedTextType.List, TypifiedTextType.FirstValue))
          names.Add(val.Item2.Value);
      }
    }

    /// <summary>
    /// Creates a new identically configured instance of this collection.
    /// </summary>
    public TypifiedTextPairCollection Clone()
    {
      // Passes all naming settings on, so the cloned pairs get the same names when added.
      return new TypifiedTextPairCollection(this.Select(tPair => tPair.Clone()), elementName, attributeName1, attributeName2, displayNameSeparator);
    }

    /// <summary>
    /// Generates documentation for each item in the collection and appends it to the section with header for the two columns specified.
    /// </summary>
    public void GenerateDocumentation(Step step, string header1 = Strings.Name, string header2 = Strings.Value, bool formatListAsColumn = true)
    {
      // Two-column table with the header row first, then one row per pair. An empty collection
      // still gives a header-only table.
      Documentation.Table tDoc = new Documentation.Table(2);

      tDoc.AddRow(header1, header2);

      foreach (TypifiedTextPair tPair in this)
        tDoc.AddRow(new Paragraph(tPair.Item1.ToString(string.Empty, Strings.And, formatListAsColumn)), new Paragraph(tPair.Item2.ToString(string.Empty, Strings.And, formatListAsColumn)));

      step.Items.Add(tDoc);
    }
  }
}
