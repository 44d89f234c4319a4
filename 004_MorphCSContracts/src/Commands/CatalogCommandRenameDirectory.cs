/*
 * Defines a catalog command that renames a directory to a new name given as typed text, with a
 * flag that controls what happens when a directory with that name exists. The path and the name
 * both add to the shared column and parameter lists and are validated against the owning action's
 * first input. Read and Save pair the DirectoryPath and DesiredName elements with a FailIfExists
 * attribute, so the settings round-trip.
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
  [HelpTopic("catalogcommand-renamedirectory")]
  [ActionCapability(ActionCapability.RenameCatalogDirectory)]
  public class CatalogCommandRenameDirectory : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandRenameDirectory(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition DirectoryPath { get; set; } = new CatalogAssetDefinition();

    /// <summary>
    /// Starts as Text-typed text, and is validated with the same extra true argument used for the
    /// Value of the increment-metric command.
    /// </summary>
    public TypifiedText DesiredName { get; set; } = new TypifiedText(TypifiedTextType.Text);

    public Boolean FailIfExists { get; set; }

    #endregion

    #region Public Methods

    public override String GetDescription() => @$"Rename directory {this.DirectoryPath.ToString()} to {this.DesiredName.ToString()}.";

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      this.DirectoryPath.CollectColumnNames(refColumnNames);
      this.DesiredName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
      this.DirectoryPath.CollectParameterNames(refParameterNames);
      this.DesiredName.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      base.ValidateProperties(res, parameters);

      this.DirectoryPath.ValidateProperties(res, "DirectoryPath", parameters, this.Action.FirstInput);
      // Validated under the label DesiredName after the directory path, so its errors follow the
      // path's errors in res.
      this.DesiredName.ValidateProperties(res, "DesiredName", true, parameters, this.Action.FirstInput);
    }

    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText(@$"Rename directory ");
      this.DirectoryPath.AddAsPathToDocumentation(step.Description, String.Empty);
      step.Description.AddText(" to ");
      // The name uses a different AddAsPathToDocumentation overload, called with two empty strings
      // and false, while the directory path takes only one empty string.
      this.DesiredName.AddAsPathToDocumentation(step.Description, String.Empty, String.Empty, false);
      step.Description.AddText(".", null);
      step.AddParagraph($@"If the target directory exists, {(this.FailIfExists ? @$"the command will fail." : @$"the command will return success.")}.");
    }

    public override void Read(XElement data)
    {
      this.DirectoryPath.Read(data.Element("DirectoryPath"));
      this.DesiredName.Read(data.Element("DesiredName"));
      // A missing attribute reads as false, and the help then says the command returns success if
      // the target exists.
      this.FailIfExists = data.GetXAttributeBoolValue("FailIfExists", false);
    }

    public override XElement Save(String name) => new XElement(
      name,
      this.DirectoryPath.Save("DirectoryPath"),
      this.DesiredName.Save("DesiredName"),
      XmlUtil.CreateAttribute("FailIfExists", this.FailIfExists)
    );

    /// <summary>
    /// Binds the copy to the given action, clones the path and the name, and copies the flag.
    /// </summary>
    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandRenameDirectory(action)
    {
      DirectoryPath = this.DirectoryPath.Clone(),
      DesiredName = this.DesiredName.Clone(),
      FailIfExists = this.FailIfExists
    };

    #endregion
  }
}
