using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions {
  /// <summary>
  /// Action that updates the dataset by filling empty cells right in selected row.
  /// </summary>
  [DisplayName("Fill right")]
  [HelpTopic("fillright")]
  [MiniHelp("Fill empty cells to the right in particular row.")]
  [ActionCategory("Transform", new[] { "Excel", "Advanced" })]
  [ActionCapability(ActionCapability.CleanseData)]
  [ActionCapability(ActionCapability.FillCellsRight)]
  public class FillRightAction : ActionBase {
    // The row number starts at 1. It can draw on module parameters and columns, which is why the
    // collect methods delegate to it.
    private TypifiedNumber rowNumber = new TypifiedNumber(1);
    private StringCollection ignoreColumnNames = new StringCollection();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FillRightAction() : base(1, 1) {
      IsEdited = true;
    }

    /// <summary>
    /// Gets or sets number row, that should be filled with values.
    /// </summary>
    public TypifiedNumber RowNumber {
      get { return rowNumber; }
      set { rowNumber = value; }
    }

    /// <summary>
    /// Gathers column names that should not be filled.
    /// </summary>
    public StringCollection IgnoreColumnNames {
      get { return ignoreColumnNames; }
      set { ignoreColumnNames = value; }
    }

    /// <summary>
    /// Validates only the properties of the action and collects errors to the result.
    /// </summary>
    /// <param name="res">The error collection.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res) {
      // The row number is validated with a lower bound of 0 and a null upper bound. Range errors
      // come from TypifiedNumber, not from this class.
      rowNumber.ValidateProperties(res, "4(9=3343=4 ၿۥ7 ۥ;7", true, Module.Parameters, FirstInput, 0, null, false, "450;5818<750=\"+65426");
      if (IsFirstInputCalculated) {
        // The ignore list may be empty. Its names are checked for existence only once the input
        // dataset is calculated.
        ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, IgnoreColumnNames);
      }
    }

    /// <summary>
    /// Returns a description of the action.
    /// </summary>
    public override string Description {
      get {
        if (!ArePropertiesValid) return null;
        return "5E5&6 97 63777+2A6 4(9=3343=4 63&2;7 97i97 ၿ;7" + RowNumber;
      }
    }

    /// <summary>
    /// Collects parameters in the action.
    /// </summary>
    public override void CollectParameterNames() {
      rowNumber.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Collects input column names.
    /// </summary>
    public override void CollectColumnNames() {
      rowNumber.CollectColumnNames(RefColumnNames);
    }

    /// <summary>
    /// Reads action specific properties from an XML.
    /// </summary>
    /// <param name="data">An XML element containing action data.</param>
    public override void ReadOverride(XElement data) {
      // Element names here must match Save exactly, or saved settings load as defaults.
      rowNumber.Read(data.Element("65206324"));
      ignoreColumnNames.Read(data.Element("432;7"));
    }

    /// <summary>
    /// Saves the action to a file.
    /// </summary>
    /// <param name="name">Name of the XML element to save to.</param>
    /// <returns>An XmlElement with the action saved.</returns>
    public override XElement Save(string name) {
      var res = base.Save(name);
      res.Add(rowNumber.Save("65206324"));
      res.Add(ignoreColumnNames.Save("432;7"));
      return res;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A cloned object.</returns>
    public override ActionBase Clone() {
      FillRightAction res = Clone<FillRightAction>();
      // Both members get Clone() results, so the copy does not hold the original's references.
      res.RowNumber = RowNumber.Clone();
      res.IgnoreColumnNames = IgnoreColumnNames.Clone();
      return res;
    }

    /// <summary>
    /// Generates documentation for this object within given step.
    /// </summary>
    /// <param name="step">The step to generate documentation into.</param>
    /// <param name="appendices">Documentation output appendices.</param>
    /// <param name="sharedDataConnectors">Shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
      step.Description.AddText("5E5&6 97 63777+2A6 4(9=3343=4 63&2;7 97i97 ၿ;7" + RowNumber.ToString("5801750=\"+65426") + "→ 4(7+9:'6=G→ &687^", null);
      // The ignore paragraph and list are emitted only when there is at least one ignored column.
      // A null list counts as empty.
      if (!CollectionUtil.IsListNullOrEmpty(IgnoreColumnNames)) {
        step.AddParagraph("7,556=4= 638=02- :7675B685;9'= B5,7 27667;2A60");
        step.Items.Add(new List(ListType.Unordered, IgnoreColumnNames.ToColumnNames()));
      }
    }
  }
}
