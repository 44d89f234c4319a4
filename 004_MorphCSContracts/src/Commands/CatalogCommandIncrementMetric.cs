/*
 * Defines a catalog command that increments a metric on one asset by a given value, holding an
 * asset definition and a typed text as its settings. The action passed to the constructor goes to
 * the base class, and validation reads that action's FirstInput, so each command stays tied to the
 * action that owns it. Read and Save use the same child element names, ItemPath and Value, so a
 * saved command loads back into the same properties.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
  [HelpTopic("catalogcommand-incrementmetric")]
  [ActionCapability(ActionCapability.IncrementMetric)]
  public class CatalogCommandIncrementMetric : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandIncrementMetric(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition ItemPath { get; set; } = new CatalogAssetDefinition();

    public TypifiedText Value { get; set; } = new TypifiedText(TypifiedTextType.Text);

    #endregion

    #region Public Methods

    /// <summary>
    /// Both settings add their names to the caller's list, so one list gathers every parameter the
    /// command refers to.
    /// </summary>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      this.ItemPath.CollectParameterNames(refParameterNames);
      this.Value.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      this.ItemPath.CollectColumnNames(refColumnNames);
      this.Value.CollectColumnNames(refColumnNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // The base checks run first, so their errors come before the errors for the two settings in
      // res.
      base.ValidateProperties(res, parameters);
      this.ItemPath.ValidateProperties(res, "ItemPath", parameters, this.Action.FirstInput);
      this.Value.ValidateProperties(res, "Value", true, parameters, this.Action.FirstInput);
    }

    public override string GetDescription() => @$"Increment metric of asset {this.ItemPath.ToString()} by {this.Value.ToString()}.";

    public override void Read(XElement data)
    {
      this.ItemPath.Read(data.Element("ItemPath"));
      this.Value.Read(data.Element("Value"));
    }

    public override XElement Save(string name) => new XElement(
      name,
      this.ItemPath.Save("ItemPath"),
      this.Value.Save("Value")
    );

    /// <summary>
    /// The new command is bound to the given action, and each setting is copied through its own
    /// Clone call instead of sharing the same reference.
    /// </summary>
    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandIncrementMetric(action)
    {
      ItemPath = this.ItemPath.Clone(),
      Value = this.Value.Clone()
    };

    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText("Increment metric of asset ");
      this.ItemPath.AddAsFileToDocumentation(step.Description);
      step.Description.AddText($" by {this.Value.ToString()}.", null);
    }

    #endregion
  }
}
