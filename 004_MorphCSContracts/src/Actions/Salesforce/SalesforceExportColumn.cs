namespace Morph.CSContracts.Actions.Salesforce;

using Morph.CSContracts.Util;

/// <summary>
/// Export column name and corresponding Salesforce table column name.
/// </summary>
public class SalesforceExportColumn : IXmlPersistable
{
  private string _columnName = string.Empty;
  private string _salesforceColumnName = string.Empty;

  /// <summary>
  /// Leaves both names empty for instances that Read fills afterwards.
  /// </summary>
  public SalesforceExportColumn()
  {
  }

  public SalesforceExportColumn(string columnName, string salesforceColumnName)
  {
    ColumnName = columnName;
    SalesforceColumnName = salesforceColumnName;
  }

  #region Public properties

  /// <summary>
  /// The column name in the export/working dataset.
  /// </summary>
  public string ColumnName
  {
    get => _columnName;
    set => _columnName = value;
  }

  /// <summary>
  /// Column name in the Salesforce table that the export column will be uploaded to.
  /// </summary>
  public string SalesforceColumnName
  {
    get => _salesforceColumnName;
    set => _salesforceColumnName = value;
  }

  #endregion Public properties

  #region IXmlPersistable implementation

  public void Read(System.Xml.Linq.XElement data)
  {
    ColumnName = XmlUtil.GetXAttributeValue(data, SalesforceExportColumnXmlNames.ColumnName, true, false);
    SalesforceColumnName = XmlUtil.GetXAttributeValue(data, SalesforceExportColumnXmlNames.SalesforceColumnName, true, false);
  }

  public virtual System.Xml.Linq.XElement Save(string name)
  {
    // Both attributes are always written, even when empty.
    return new System.Xml.Linq.XElement(name,
                             XmlUtil.CreateAttribute(SalesforceExportColumnXmlNames.ColumnName, ColumnName),
                             XmlUtil.CreateAttribute(SalesforceExportColumnXmlNames.SalesforceColumnName, SalesforceColumnName));
  }
  #endregion IXmlPersistable implementation

  /// <summary>
  /// A shallow copy is enough because the only state is two strings, which are immutable.
  /// </summary>
  public SalesforceExportColumn Clone() => (SalesforceExportColumn)MemberwiseClone();

  public override string ToString()
  {
    // For example, ColumnName "Email" and SalesforceColumnName "Email__c" give "Email =>
    // Email__c".
    return ColumnName + " => " + SalesforceColumnName;
  }
}
