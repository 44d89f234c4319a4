/*
 * Defines a catalog command that lists directories, either in the current directory or in a chosen
 * one. The InDirectory flag decides whether the Directory setting counts: column and parameter
 * collection, validation and documentation use Directory only when the flag is true. Read and Save
 * carry Directory either way, so a path that was entered is kept while the flag is off.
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
  [HelpTopic("catalogcommand-listdirectories")]
  [ActionCapability(ActionCapability.ListCatalogDirectories)]
  public class CatalogCommandListDirectories : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandListDirectories(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition Directory { get; set; } = new CatalogAssetDefinition();

    public bool InDirectory { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// With InDirectory false the text is "List directories in current directory"; with it true,
    /// the directory's text follows "List directories " directly.
    /// </summary>
    public override string GetDescription() => @$"List directories " + (this.InDirectory ? this.Directory.ToString() : @$"in current directory");

    public override void Read(XElement data)
    {
      this.Directory.Read(data.Element("Directory"));
      // A missing InDirectory attribute reads as false, so XML without it falls back to listing
      // the current directory.
      this.InDirectory = data.GetXAttributeBoolValue("InDirectory", false);
    }

    public override XElement Save(String name) => new XElement(name, new object[]
    {
      this.Directory.Save("Directory"),
      XmlUtil.CreateAttribute("InDirectory", this.InDirectory)
    });

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      // With the flag off, no names from Directory are added, so names from an unused path never
      // reach the list.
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
      // Directory is validated only when it is used, so an empty or incomplete path raises no
      // error while the flag is false.
      if (this.InDirectory)
      {
        this.Directory.ValidateProperties(res, "Directory", parameters, this.Action.FirstInput);
      }
    }

    public override void GenerateDocumentation(Step step)
    {
      if (this.InDirectory)
      {
        Paragraph paragraph = step.AddParagraph(@$"Return all directories in folder ");
        this.Directory.AddAsPathToDocumentation(paragraph, String.Empty);
        paragraph.AddText(@$".");
      }
      else
      {
        step.AddParagraph(@$"Return all directories in current directory.");
      }
    }

    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandListDirectories(action)
    {
      Directory = this.Directory.Clone(),
      InDirectory = this.InDirectory
    };

    #endregion
  }
}
