namespace Morph.CSContracts.Filters;

using System.Xml.Linq;
using Util;

/// <summary>
/// How a list filter is shown: the widths of its value and count columns.
/// </summary>
public class ListFacetPresentationInfo : FacetPresentationInfo
{
  public int ValueColumnWidth { get; set; }

  public int CountColumnWidth { get; set; }

  public override void Read(XElement data)
  {
    ValueColumnWidth = XmlUtil.GetXAttributeIntValue(data, nameof(ValueColumnWidth));
    CountColumnWidth = XmlUtil.GetXAttributeIntValue(data, nameof(CountColumnWidth));
  }

  public override XElement Save(string name)
  {
    return new XElement(name,
      new XAttribute(nameof(ValueColumnWidth), ValueColumnWidth),
      new XAttribute(nameof(CountColumnWidth), CountColumnWidth));
  }

  public override FacetPresentationInfo? Clone()
  {
    return new ListFacetPresentationInfo { ValueColumnWidth = ValueColumnWidth, CountColumnWidth = CountColumnWidth };
  }
}
