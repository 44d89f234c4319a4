/*
 * Defines a catalog command that lists the fields of one asset, set by a single asset definition.
 * The property is named Item, but its XML element and its validation label are both ItemPath.
 * Renaming the property leaves stored data unaffected, while changing that string would stop saved
 * commands from loading. The documentation names five output columns and says that only fields
 * with a value for every asset context key are returned.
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

namespace Morph.CSContracts.Commands
{
  [HelpTopic("catalogcommand-listfields")]
  [ActionCapability(ActionCapability.ListCatalogAssetFields)]
  public class CatalogCommandListFields : CatalogCommandBase
  {
    #region Constructors

    public CatalogCommandListFields(CatalogCommandAction action) : base(action) { }

    #endregion

    #region Public Properties

    public CatalogAssetDefinition Item { get; set; } = new CatalogAssetDefinition();

    #endregion

    #region Public Methods

    public override String GetDescription() => @$"List fields of item {this.Item.ToString()}";

    public override void CollectColumnNames(List<string> refColumnNames)
    {
      this.Item.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
      this.Item.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      base.ValidateProperties(res, parameters);

      this.Item.ValidateProperties(res, "ItemPath", parameters, this.Action.FirstInput);
    }

    public override void GenerateDocumentation(Step step)
    {
      Paragraph paragraph = step.AddParagraph("Return all fields in asset ");
      this.Item.AddAsPathToDocumentation(paragraph, String.Empty);
      paragraph.AddText(@$" that have a value for all the asset context keys.");

      // These five names go into the help as a plain unordered list; they are text only and are
      // not linked to any member of this class.
      step.Items.Add(new List(ListType.Unordered, new[]
      {
       "ItemPath",
       "FieldName",
       "Value",
       "FieldType",
       "FieldSubtype"
      }));
    }

    /// <summary>
    /// Read and Save both use the ItemPath element, so saved and loaded commands stay in step.
    /// </summary>
    public override void Read(XElement data) => this.Item.Read(data.Element("ItemPath"));

    public override XElement Save(String name) => new XElement(
      name,
      this.Item.Save("ItemPath")
    );

    public override CatalogCommandBase Clone(CatalogCommandAction action) => new CatalogCommandListFields(action)
    {
      Item = this.Item.Clone()
    };

    #endregion
  }
}
