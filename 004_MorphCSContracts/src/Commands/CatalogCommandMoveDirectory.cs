/*
 * Defines a catalog command that moves a directory into a target directory, with a flag that
 * controls what happens when the target exists. Both paths add to the shared column and parameter
 * lists and are validated against the owning action's first input, each under its own label. Read
 * and Save pair the DirectoryPath and TargetDirectoryPath elements with a FailIfExists attribute,
 * so all three settings round-trip.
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
  [HelpTopic("catalogcommand-movedirectory")]
  [ActionCapability(ActionCapability.MoveCatalogDirectory)]
  public class CatalogCommandMoveDirectory : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandMoveDirectory(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition DirectoryPath { get; set; } = new CatalogAssetDefinition();

    public CatalogAssetDefinition TargetDirectoryPath { get; set; } = new CatalogAssetDefinition();

    /// <summary>
    /// When true, the documented outcome for an existing target is failure; when false, which is
    /// the default, it is success.
    /// </summary>
    public Boolean FailIfExists { get; set; }

    #endregion

    #region Public Methods

    public override String GetDescription() => @$"Move folder {this.DirectoryPath.ToString()} to {this.TargetDirectoryPath.ToString()}.";

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      this.DirectoryPath.CollectColumnNames(refColumnNames);
      this.TargetDirectoryPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
      this.DirectoryPath.CollectParameterNames(refParameterNames);
      this.TargetDirectoryPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // Base errors are added first, then errors for the source and then the target, so res lists
      // them in that order.
      base.ValidateProperties(res, parameters);

      this.DirectoryPath.ValidateProperties(res, "DirectoryPath", parameters, this.Action.FirstInput);
      this.TargetDirectoryPath.ValidateProperties(res, "TargetDirectoryPath", parameters, this.Action.FirstInput);
    }

    /// <summary>
    /// The first sentence is built on step.Description with both paths rendered between fixed
    /// words, and the behaviour for an existing target goes into a separate paragraph chosen by
    /// FailIfExists.
    /// </summary>
    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText("Move folder ");
      this.DirectoryPath.AddAsPathToDocumentation(step.Description, String.Empty);
      step.Description.AddText(" to folder ");
      this.TargetDirectoryPath.AddAsPathToDocumentation(step.Description, String.Empty);
      step.Description.AddText(".", null);
      step.AddParagraph($@"If the target directory exists, {(this.FailIfExists ? @$"the command will fail." : @$"the command will return success.")}.");
    }

    public override void Read(XElement data)
    {
      this.DirectoryPath.Read(data.Element("DirectoryPath"));
      this.TargetDirectoryPath.Read(data.Element("TargetDirectoryPath"));
      // Without the attribute the flag reads as false, so such XML documents success when the
      // target already exists.
      this.FailIfExists = data.GetXAttributeBoolValue("FailIfExists", false);
    }

    public override XElement Save(String name) => new XElement(
      name,
      this.DirectoryPath.Save("DirectoryPath"),
      this.TargetDirectoryPath.Save("TargetDirectoryPath"),
      XmlUtil.CreateAttribute("FailIfExists", this.FailIfExists)
    );

    /// <summary>
    /// The copy belongs to the given action, with both paths cloned and the flag copied.
    /// </summary>
    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandMoveDirectory(action)
    {
      DirectoryPath = this.DirectoryPath.Clone(),
      TargetDirectoryPath = this.TargetDirectoryPath.Clone(),
      FailIfExists = this.FailIfExists
    };

    #endregion
  }
}
