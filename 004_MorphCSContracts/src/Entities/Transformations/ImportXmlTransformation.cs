using System.Xml.Linq;
using System.Linq;
using System.Xml;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations
{
  /// <summary>
  /// Defines a transformation for importing from an XML file.
  /// </summary>
  [HelpTopic("importxml")]
  [Tags(new [] { "File" })]
  [MiniHelp(@"Import data from an XML file.")]
  [StartTransformation]
  [DisplayName(@"Import from XML")]
  public class ImportXmlTransformation : TransformationBase
  {
    #region Public properties

    /// <summary>
    /// Gets or sets the name of the file to load from.
    /// </summary>
    public TypifiedPath FileName { get; set; }

    /// <summary>
    /// Gets or sets the XML path in the file.
    /// </summary>
    /// <value>The path.</value>
    public string Path { get; set; }

    /// <summary>
    /// Gets or sets the DTD processing type.
    /// </summary>
    public DtdProcessing DtdProcessing { get; set; }

    /// <summary>
    /// Gets or sets the decimal separator.
    /// </summary>
    public DecimalSeparator DecimalSeparator { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether all columns should be loaded or only some.
    /// </summary>
    /// <value><c>true</c> if all columns are loaded; otherwise, <c>false</c>.</value>
    public bool LoadAllColumns { get; set; }

    /// <summary>
    /// Gets or sets the columns to load.
    /// </summary>
    /// <value>The column names.</value>
    public StringCollection ColumnNames { get; set; }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportXmlTransformation"/> class.
    /// </summary>
    public ImportXmlTransformation() : base(noFirstInput, onePrimaryOutput)
    {
      FileName = new TypifiedPath();
      Path = string.Empty;
      // DTD processing starts as Prohibit, and Read uses the same value when the attribute is
      // missing.
      DtdProcessing = DtdProcessing.Prohibit;
      DecimalSeparator = DecimalSeparator.Point;
      // New instances load every column; the column list only matters once this is set to false.
      LoadAllColumns = true;
      ColumnNames = new StringCollection();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportXmlTransformation"/> class.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    public ImportXmlTransformation(string fileName) : this()
    {
      FileName.Value = fileName;
    }

    /// <summary>
    /// Validates the properties specific to this transformation.
    /// </summary>
    /// <param name="proj">The project.</param>
    /// <param name="res">The collection of validation errors.</param>
    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      FileName.ValidateProperties(
        res, 
        Resources.FilePath, 
        true, 
        proj.Parameters);
      // Choosing a subset with an empty list would load nothing, so it is reported as an error.
      if (!LoadAllColumns && !ColumnNames.Any())
      {
        res.Add(Resources.NoColumnNames);
      }
    }

    #region Public overrides

    /// <summary>
    /// Gets the short transformation description based on its properties.
    /// </summary>
    public override string Description
    {
      get
      {
        if (ArePropertiesValid)
        {
          // Picks the column phrase: all columns, a single column, or the count followed by a
          // plural phrase, e.g. 3 columns gives "3" plus that phrase.
          var cols = LoadAllColumns
            ? Resources.LoadColumnsAll
            : ColumnNames.Count == 1 
              ? Resources.LoadColumnsSingle 
              : ColumnNames.Count + Resources.LoadColumnsMultiple;
          return Resources.LoadColumns + cols + Resources.From + FileName.ToString(true);
        }
        return null;
      }
    }

    /// <summary>
    /// Collects the parameter names.
    /// </summary>
    public override void CollectParameterNames()
    {
      FileName.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Reads the properties of the transformation from an XML element.
    /// </summary>
    /// <param name="data">The XML element.</param>
    public override void ReadOverride(XElement data)
    {
      FileName.Read(data.Element(Elem.FileName));
      Path = data.GetXAttributeValue(Att.Path, false);
      DtdProcessing = data.GetXAttributeEnumValue<DtdProcessing>(Att.DtdProcessing, DtdProcessing.Prohibit);
      DecimalSeparator = data.GetXAttributeEnumValue<DecimalSeparator>(Att.DecimalSeparator, DecimalSeparator.Point);
      // A file without the attribute reads as false, unlike the constructor default of true.
      LoadAllColumns = data.GetXAttributeBoolValue(Att.LoadAllColumns, false);
      // The column list is read only for a subset load that also has the element, so the existing
      // list is kept otherwise.
      if (!LoadAllColumns && data.Element(Elem.Columns) != null)
      {
        ColumnNames.Read(data.Element(Elem.Columns));
      }
    }

    /// <summary>
    /// Saves the transformation as an XML element of the project file.
    /// </summary>
    /// <param name="name">The name of the XML element.</param>
    public override XElement Save(string name)
    {
      var res = base.Save(name);
      res.Add(FileName.Save(Elem.FileName), 
        new XAttribute(Att.Path, Path),
        new XAttribute(Att.DtdProcessing, DtdProcessing),
        new XAttribute(Att.DecimalSeparator, DecimalSeparator),
        new XAttribute(Att.LoadAllColumns, LoadAllColumns));
      // The column list is written only for a subset load, matching the condition Read uses.
      if (!LoadAllColumns)
      {
        res.Add(ColumnNames.Save(Elem.Columns));
      }
      return res;
    }

    /// <summary>
    /// Deep clones this instance of the transformation.
    /// </summary>
    /// <returns>The clone of this instance.</returns>
    public override TransformationBase Clone()
    {
      return new ImportXmlTransformation 
      { 
        FileName = FileName.Clone(),
        Path = Path,
        DtdProcessing = DtdProcessing,
        DecimalSeparator = DecimalSeparator,
        LoadAllColumns = LoadAllColumns,
        ColumnNames = ColumnNames.Clone()
      };
    }

    /// <summary>
    /// Generates the documentation item for this transformation.
    /// </summary>
    /// <param name="step">The step item to populate.</param>
    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText(string.Format(
        Resources.ImportData,
        (LoadAllColumns ? Resources.LoadColumnsAll : ColumnNames.QuantityString(Resources.Column)) + Resources.From));
      step.Description.AddFileName(FileName.ToString(false));
      var text = Resources.XmlPath;
      text += Resources.EqualsSign + Util.InDoubleQuotes(Path);
      // Maps every DtdProcessing value to its text; a value outside these three would make the
      // lookup throw.
      var dict = new System.Collections.Generic.Dictionary<DtdProcessing, string> 
      { { DtdProcessing.Prohibit, Resources.DTDProhibit }, { DtdProcessing.Ignore, Resources.DTDIgnore }, { DtdProcessing.Parse, Resources.DTDParse } };
      text += Resources.DTDProcessing + dict[DtdProcessing];
      text += Resources.DecSeparator + this.DecimalSeparator.GetEnumDescription().ToLower();
      text += Resources.Dot;
      step.Description.AddText(text);
      if (!LoadAllColumns)
      {
        // The column list appears in the documentation only for a subset load.
        step.Items.Add(new List(ListType.Unordered, ColumnNames));
      }
    }

    #endregion
  }
}
