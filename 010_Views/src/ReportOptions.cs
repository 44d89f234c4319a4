/*
 * Holds three boolean report flags and moves them to and from one child XML element. LoadFromXml
 * passes each flag's current value as the fallback when reading it back. SaveToXml appends a new
 * child each time it is called. IsSameAs compares all three flags, and Clone copies them.
 */
#nullable disable annotations
using System.Xml.Linq;

using Morph.CSContracts.Util;

#region ReportOptions Class
public sealed class ReportOptions
{
 #region Private Fields
 bool m_firstFlag;
 bool m_secondFlag;
 bool m_thirdFlag;
 #endregion Private Fields

 #region Constructor
 public ReportOptions() { }
 #endregion Constructor

 #region Public Members
 public bool GetFirstFlag()
 {
  return(m_firstFlag);
 }

 public void SetFirstFlag(bool value)
 {
  m_firstFlag = value;
 }

 public bool GetSecondFlag()
 {
  return(m_secondFlag);
 }

 public void SetSecondFlag(bool value)
 {
  m_secondFlag = value;
 }

 public bool GetThirdFlag()
 {
  return(m_thirdFlag);
 }

 public void SetThirdFlag(bool value)
 {
  m_thirdFlag = value;
 }

 public void LoadFromXml(XElement element)
 {
  // If the options element is missing, all three flags keep their current values.
  XElement options = element.Element(ResourceStrings.ResolveString(548583050));
  if(options != null)
  {
   SetFirstFlag(XmlUtil.GetXElementBoolValue(options, ResourceStrings.ResolveString(548583095), GetFirstFlag()));
   SetSecondFlag(XmlUtil.GetXElementBoolValue(options, ResourceStrings.ResolveString(548583078), GetSecondFlag()));
   SetThirdFlag(XmlUtil.GetXElementBoolValue(options, ResourceStrings.ResolveString(548582997), GetThirdFlag()));
  }
 }

 public void SaveToXml(XElement element)
 {
  XElement options = new XElement(ResourceStrings.ResolveString(548583050));
  // A new options child is added on every call, so saving twice into the same element gives two
  // children, and LoadFromXml reads only the first one.
  element.Add(options);
  options.Add(
   new XElement(ResourceStrings.ResolveString(548583095), GetFirstFlag()),
   new XElement(ResourceStrings.ResolveString(548583078), GetSecondFlag()),
   new XElement(ResourceStrings.ResolveString(548582997), GetThirdFlag()));
 }

 public bool IsSameAs(ReportOptions other)
 {
  return(other != null && GetFirstFlag() == other.GetFirstFlag() && GetSecondFlag() == other.GetSecondFlag() && GetThirdFlag() == other.GetThirdFlag());
 }

 public ReportOptions Clone()
 {
  // A memberwise copy is enough here because the only fields are booleans.
  return((ReportOptions)MemberwiseClone());
 }
 #endregion Public Members
}
#endregion ReportOptions Class
