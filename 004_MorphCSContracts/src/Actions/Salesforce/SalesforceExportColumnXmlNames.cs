namespace Morph.CSContracts.Actions.Salesforce;

/// <summary>
/// XML attribute names of the Salesforce export column; each is the name of the property it saves.
/// </summary>
internal static class SalesforceExportColumnXmlNames
{
  public const string ColumnName = "ColumnName";
  public const string SalesforceColumnName = "SalesforceColumnName";
}
