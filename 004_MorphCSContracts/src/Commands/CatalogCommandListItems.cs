/*
 * Defines a catalog command that lists assets, either across the whole catalog or in one
 * directory. InDirectory controls whether Directory is used for column and parameter collection,
 * validation, description and documentation. Read and Save always carry Directory along with an
 * InDirectory attribute. A new command has InDirectory false, so it lists everything until a
 * directory is switched on.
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
  [HelpTopic("catalogcommand-listitems")]
  [ActionCapability(ActionCapability.ListCatalogAssets)]
  public class CatalogCommandListItems : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandListItems(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition Directory { get; set; } = new CatalogAssetDefinition();

    public bool InDirectory { get; set; }

    #region Override Methods

    /// <summary>
    /// Returns a fixed sentence when no directory is chosen; otherwise it appends the directory's
    /// text after "in".
    /// </summary>
    public override String GetDescription()
    {
      if (!this.InDirectory)
      {
        return @$"Returns all assets that are present in the catalog.";
      }

      return @$"Returns all assets that are present in the catalog in " + this.Directory.ToString();
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      if (this.InDirectory)
      {
        this.Directory.CollectColumnNames(refColumnNames);
      }
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
      if (this.InDirectory)
      {
        this.Directory.CollectParameterNames(refParameterNames);
      }
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      base.ValidateProperties(res, parameters);
      if (this.InDirectory)
      {
        this.Directory.ValidateProperties(res, "Directory", parameters, this.Action.FirstInput);
      }
    }

    /// <summary>
    /// The paragraph is built in pieces so the directory can be rendered as a path between the two
    /// text parts.
    /// </summary>
    public override void GenerateDocumentation(Step step)
    {
      if (this.InDirectory)
      {
        Paragraph paragraph = step.AddParagraph(@$"Return all assets in folder ");
        this.Directory.AddAsPathToDocumentation(paragraph, String.Empty);
        paragraph.AddText(@$".");
      }
      else
      {
        step.AddParagraph(@$"Return all assets in current folder.");
      }
    }

    public override void Read(XElement data)
    {
      this.Directory.Read(data.Element("Directory"));
      // A missing attribute reads as false, the same value a newly built command starts with.
      this.InDirectory = data.GetXAttributeBoolValue("InDirectory", false);
    }

    public override XElement Save(String name) => new XElement(name, new object[]
    {
      this.Directory.Save("Directory"),
      XmlUtil.CreateAttribute("InDirectory", this.InDirectory)
    });

    /// <summary>
    /// Copies the flag by value and the directory through its Clone call, and binds the copy to the
    /// given action.
    /// </summary>
    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandListItems(action)
    {
      Directory = this.Directory.Clone(),
      InDirectory = this.InDirectory
    };

    #endregion

    #endregion
  }
}
