/*
 * Describes a new sheet to create: a typified sheet name and an option for what to do if the sheet
 * already exists. Validation, name collection, XML and cloning all go through SheetName. The
 * option is stored as an attribute and reads back as Fail when it is absent.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

public class NewGoogleSheetDefinition
{
  public NewGoogleSheetDefinition() { }

  /// <summary>
  /// Created up front because Read fills SheetName in place.
  /// </summary>
  private TypifiedText sheetName = new( TypifiedTextType.Text );
  public TypifiedText SheetName { 
    get => sheetName;
    set { sheetName = value; }
  }

  private NewGoogleSheetExistsOption sheetExistsOption;
  public NewGoogleSheetExistsOption SheetExistsOption {
    get => sheetExistsOption;
    set { sheetExistsOption = value; }
  }

  public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset) {
    // Only the sheet name is validated; the exists option is not checked.
    SheetName.ValidateProperties( res, "SheetName", true, parameters, metaDataset );
  }

  public void CollectColumnNames(List<string> names) => SheetName.CollectColumnNames( names );
  public void CollectParameterNames(List<string> names) => SheetName.CollectParameterNames( names );

  public void Read(XElement data) {
    SheetName.Read( data.Element( "SheetName" ) );
    // If the attribute is missing, the option defaults to Fail.
    SheetExistsOption = XmlUtil.GetXAttributeEnumValue( data, "SheetExistsOption", NewGoogleSheetExistsOption.Fail );
  }

  public XElement Save(string name) =>
    new( name,
         SheetName.Save( "SheetName" ),
         XmlUtil.CreateAttribute( "SheetExistsOption", SheetExistsOption )
    );

  /// <summary>
  /// SheetName is cloned, so changing the copy's text does not change the original.
  /// </summary>
  public NewGoogleSheetDefinition Clone() => new()
  {
    SheetName = SheetName.Clone(),
    SheetExistsOption = SheetExistsOption
  };

  /// <summary>
  /// Writes two paragraphs. The exists option's enum description is lowercased so it fits inside
  /// the sentence.
  /// </summary>
  public void GenerateDocumentation(Step step) {
    // e.g.: Create Google Sheet with name 'Sheet1'.
    step.AddParagraph( ProjectNodeResources.Create_New_Google_Sheet_with_name__ + SheetName.ToString( string.Empty, "result", false, string.Empty ) + "." );
    // e.g.: If sheet already exists then Fail (default).
    step.AddParagraph( ProjectNodeResources.If_sheet_already_exists_then__ + ( EnumUtil.GetEnumDescription( SheetExistsOption ) ).ToLower() + "." );
  }
}
