namespace Morph.CSContracts.Filters;

using System.Xml.Linq;
using Util;

/// <summary>
/// How a regular-expression filter is shown: the description its editor displays.
/// </summary>
public class RegexFacetPresentationInfo : FacetPresentationInfo
{
  public string Description { get; set; } = string.Empty;

  public override void Read(XElement data)
  {
    Description = XmlUtil.GetXAttributeValue(data, nameof(Description), true, false);
  }

  public override XElement Save(string name)
  {
    return new XElement(name, new XAttribute(nameof(Description), Description ?? string.Empty));
  }

  public override FacetPresentationInfo? Clone()
  {
    return new RegexFacetPresentationInfo { Description = Description };
  }
}
