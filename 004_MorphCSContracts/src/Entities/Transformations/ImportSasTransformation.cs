using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations
{
  /// <summary>
  /// Defines a transformation for importing from a SAS file.
  /// </summary>
  [StartTransformation]
  [HelpTopic("importsas")]
  [MiniHelp(@"Import from a SAS file (.sas7bdat).")]
  [Tags(new [] { "File" })]
  [DisplayName(@"Import from SAS file")]
  public class ImportSasTransformation : TransformationBase
  {
    #region Public properties

    /// <summary>
    /// Gets or sets the name of the file to import from.
    /// </summary>
    public TypifiedPath FileName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use column labels instead of names as column names.
    /// </summary>
    public bool UseLabels { get; set; }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportSasTransformation"/> class.
    /// </summary>
    public ImportSasTransformation()
      : base(noFirstInput, onePrimaryOutput)
    {
      // Starts with an empty path so validation, saving and cloning can call members on FileName
      // without a null check.
      FileName = new TypifiedPath();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportSasTransformation"/> class.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    public ImportSasTransformation(string fileName)
      : this()
    {
      FileName = new TypifiedPath(fileName);
    }

    /// <summary>
    /// Validates the properties specific to this transformation.
    /// </summary>
    /// <param name="proj">The project.</param>
    /// <param name="res">The collection of validation errors.</param>
    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      // The path is required here, so an empty file name yields a validation error.
      FileName.ValidateProperties(
        res, 
        Resources.FilePath, 
        true, 
        proj.Parameters);
    }

    #region Public overrides

    /// <summary>
    /// Gets the short transformation description based on its properties.
    /// </summary>
    public override string Description 
    { 
      get 
      {
        // Returns null while properties are invalid, so the caller can tell a missing description
        // apart from an empty one.
        return ArePropertiesValid 
          ? Resources.ImportFile + FileName.ToString(true)
          : null;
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
      // UseLabels falls back to false when the attribute is absent from the project file.
      FileName.Read(data.Element(Elem.FileName));
      UseLabels = data.GetXAttributeBoolValue(Att.UseLabels, false);
    }

    /// <summary>
    /// Saves the transformation as an XML element of the project file.
    /// </summary>
    /// <param name="name">The name of the XML element.</param>
    /// <returns>The XML element.</returns>
    public override XElement Save(string name)
    {
      // The base element is built first; this step only appends its own path element and the label
      // flag.
      var x = base.Save(name);
      x.Add(FileName.Save(Elem.FileName), new XAttribute(Att.UseLabels, UseLabels));
      return x;
    }

    /// <summary>
    /// Deep clones this instance of the transformation.
    /// </summary>
    /// <returns>The clone of this instance.</returns>
    public override TransformationBase Clone()
    {
      // FileName is cloned so edits to the copy's path do not change this instance; UseLabels is a
      // value copy.
      return new ImportSasTransformation { FileName = FileName.Clone(), UseLabels = UseLabels };
    }

    /// <summary>
    /// Generates the documentation item for this transformation.
    /// </summary>
    /// <param name="step">The step item to populate.</param>
    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText(Resources.ImportDataFromFile);
      step.Description.AddFileName(FileName.ToString(false));
      // The label note is added only when labels replace names, so the default case leaves it out.
      if (UseLabels)
      {
        step.Description.AddText(Resources.UsingColumnLabelsAsNames);
      }
    }

    #endregion
  }
}
