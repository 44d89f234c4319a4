/*
 * Describes a new spreadsheet file to create: a folder path, a file name, an option for an
 * existing file, and a first sheet name, each stored as typified text except the option. Name
 * collection covers all three texts in a fixed order, and only the file and sheet names are
 * validated. XML uses one child element per text plus an attribute for the option, which reads
 * back as Fail when absent. The documentation text changes depending on whether a folder path has
 * a value.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

public class NewGoogleSpreadsheetDefinition
{
  public NewGoogleSpreadsheetDefinition() { }

  /// <summary>
  /// All three texts are created up front because Read fills them in place.
  /// </summary>
  private TypifiedText folderPath = new( TypifiedTextType.Text );
  public TypifiedText FolderPath { 
    get => folderPath;
    set { folderPath = value; }
  }

  private TypifiedText fileName = new( TypifiedTextType.Text );
  public TypifiedText FileName { 
    get => fileName;
    set { fileName = value; }
  }

  private NewGoogleSpreadsheetExistsOption spreadsheetExistsOption;
  public NewGoogleSpreadsheetExistsOption SpreadsheetExistsOption {
    get => spreadsheetExistsOption;
    set { spreadsheetExistsOption = value; }
  }

  private TypifiedText sheetName = new( TypifiedTextType.Text );
  public TypifiedText SheetName { 
    get => sheetName;
    set { sheetName = value; }
  }

  public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset) {
    // FolderPath is not passed to validation, so it can be left empty.
    FileName.ValidateProperties( res, "FileName", true, parameters, metaDataset );
    SheetName.ValidateProperties( res, "SheetName", true, parameters, metaDataset );
  }

  /// <summary>
  /// Appends names from folder, file and sheet, in that order, to the same list. Nothing here
  /// removes duplicates.
  /// </summary>
  public void CollectColumnNames(List<string> names) {
    FolderPath.CollectColumnNames( names );
    FileName.CollectColumnNames( names );
    SheetName.CollectColumnNames( names );
  }

  public void CollectParameterNames(List<string> names) {
    FolderPath.CollectParameterNames( names );
    FileName.CollectParameterNames( names );
    SheetName.CollectParameterNames( names );
  }

  public void Read(XElement data) {
    FolderPath.Read( data.Element( "FolderPath" ) );
    FileName.Read( data.Element( "FileName" ) );
    // If the attribute is missing, the option defaults to Fail.
    SpreadsheetExistsOption = XmlUtil.GetXAttributeEnumValue( data, "SpreadsheetExistsOption", NewGoogleSpreadsheetExistsOption.Fail );
    SheetName.Read( data.Element( "SheetName" ) );
  }

  /// <summary>
  /// Saves the three texts as child elements named after their properties, with the option as an
  /// attribute.
  /// </summary>
  public XElement Save(string name) =>
    new( name,
         FolderPath.Save( "FolderPath" ),
         FileName.Save( "FileName" ),
         XmlUtil.CreateAttribute( "SpreadsheetExistsOption", SpreadsheetExistsOption ),
         SheetName.Save( "SheetName" )
    );

  /// <summary>
  /// Each text is cloned, so the copy can be edited on its own.
  /// </summary>
  public NewGoogleSpreadsheetDefinition Clone() => new()
  {
    FolderPath = FolderPath.Clone(),
    FileName = FileName.Clone(),
    SpreadsheetExistsOption = SpreadsheetExistsOption,
    SheetName = SheetName.Clone()
  };

  public void GenerateDocumentation(Step step) {
    // e.g.: Create new Google Sheet file called 'SpreadsheetName.gsheet' with new sheet called 'SheetName'.
    if ( !FolderPath.HasValue ) {
      // With no folder, a single sentence names the file and the sheet. The sheet name is then
      // written again in the last paragraph.
      step.AddParagraph( ProjectNodeResources.Create_new_Google_Sheet_file_called__ + FileName.ToString( string.Empty, "result", false, string.Empty ) + ProjectNodeResources._with_new_sheet_called__ + SheetName.ToString( "ruleEngine", "functionEvaluatorContext", false, string.Empty ) + "." );
    } else {
      // e.g.: Create new Google Sheet file called 'file.gsheet' in folder '/Shared drives/SharedDrive'.
      var p = step.AddParagraph( ProjectNodeResources.Create_new_Google_Sheet_file_called__ + FileName.ToString( string.Empty, "result", false, string.Empty ) + ProjectNodeResources._in_folder__ );
      // The folder path is added to paragraph p, and the period is added after it, closing the
      // sentence.
      FolderPath.AddAsFolderToDocumentation( p, "functionEvaluatorContext" );
      p.AddText( ".", null );
    }
    // If spreadsheet file already exists then Fail (default).
    step.AddParagraph( ProjectNodeResources.If_spreadsheet_already_exists_then__ + ( EnumUtil.GetEnumDescription( SpreadsheetExistsOption ) ).ToLower() + "." );
    // Always added, so the sheet name appears in the documentation whether or not a folder is set.
    step.AddParagraph( ProjectNodeResources.Use_sheet_name_ + SheetName.ToString( "ruleEngine", "functionEvaluatorContext", false, string.Empty ) + "." );
  }
}
