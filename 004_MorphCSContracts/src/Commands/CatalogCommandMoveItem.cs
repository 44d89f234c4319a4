/*
 * Defines a catalog command that moves one asset into a target directory, using an overwrite
 * behaviour to decide what happens when an item with the same name is already there. Both asset
 * definitions add to the shared column and parameter lists and are validated against the owning
 * action's first input. In XML the asset path is stored under the element name Item, not ItemPath.
 * Read and Save both use that name, so changing it in only one of them breaks loading.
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
  [HelpTopic("catalogcommand-moveitem")]
  [ActionCapability(ActionCapability.MoveCatalogAsset)]
  public class CatalogCommandMoveItem : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandMoveItem(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition ItemPath { get; set; } = new CatalogAssetDefinition();

    public CatalogAssetDefinition TargetDirectoryPath { get; set; } = new CatalogAssetDefinition();

    /// <summary>
    /// Defaults to DoNothing, the same value Read uses when the attribute is absent, so new and
    /// loaded commands agree.
    /// </summary>
    public CatalogCommandOverwriteBehavior OverwriteBehavior { get; set; } = CatalogCommandOverwriteBehavior.DoNothing;

    #endregion

    #region Public Methods

    public override String GetDescription() => @$"Move asset {this.ItemPath.ToString()} to {this.TargetDirectoryPath.ToString()}";

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      this.ItemPath.CollectColumnNames(refColumnNames);
      this.TargetDirectoryPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
      this.ItemPath.CollectParameterNames(refParameterNames);
      this.TargetDirectoryPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      base.ValidateProperties(res, parameters);

      this.ItemPath.ValidateProperties(res, "ItemPath", parameters, this.Action.FirstInput);
      this.TargetDirectoryPath.ValidateProperties(res, "TargetDirectoryPath", parameters, this.Action.FirstInput);
    }

    /// <summary>
    /// The asset is rendered as a file and the target as a folder, while the directory commands
    /// render both as paths.
    /// </summary>
    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText("Move asset ");
      this.ItemPath.AddAsFileToDocumentation(step.Description);
      step.Description.AddText(" to ", null);
      this.TargetDirectoryPath.AddAsFolderToDocumentation(step.Description);
      step.Description.AddText(".", null);
      // Match picks the phrase paired with the current OverwriteBehavior; for example, Fail gives
      // "the command will fail."
      step.AddParagraph(@$"If a file with the item's name exists in the target directory, {HelperUtil.Match(this.OverwriteBehavior,
      (CatalogCommandOverwriteBehavior.Overwrite, @$"it will be overwritten."),
      (CatalogCommandOverwriteBehavior.Fail, @$"the command will fail."),
      (CatalogCommandOverwriteBehavior.DoNothing, @$"the command will return success.")
    )}.");
    }

    public override void Read(XElement data)
    {
      this.ItemPath.Read(data.Element("Item"));
      this.TargetDirectoryPath.Read(data.Element("TargetDirectoryPath"));
      this.OverwriteBehavior = data.GetXAttributeEnumValue("OverwriteBehavior", CatalogCommandOverwriteBehavior.DoNothing);
    }

    public override XElement Save(String name) => new XElement(
      name,
      this.ItemPath.Save("Item"),
      this.TargetDirectoryPath.Save("TargetDirectoryPath"),
      XmlUtil.CreateAttribute("OverwriteBehavior", this.OverwriteBehavior)
    );

    /// <summary>
    /// Copies the enum value directly and clones both paths for the new action.
    /// </summary>
    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandMoveItem(action)
    {
      ItemPath = this.ItemPath.Clone(),
      TargetDirectoryPath = this.TargetDirectoryPath.Clone(),
      OverwriteBehavior = this.OverwriteBehavior
    };

    #endregion
  }
}
