/*
 * Holds a named set of actions that can be switched on or off, and reads and writes it as XML
 * attributes plus one child element. Both directions use the same resource names, so a node that
 * is written reads back the same.
 */
using Morph.CSContracts.Util;
using System.Xml.Linq;
internal sealed class ActionNode{private bool enabled;private string name=string.Empty;private DbTableCollection actions=new DbTableCollection();public ActionNode()
{
}
public ActionNode(string b,bool d)
{
Name=b;SetEnabled(d);}
public string Name {
get {
return name;
}
set {
name=value;
}
}
public bool GetEnabled()
{
return enabled;
}
public void SetEnabled(bool b)
{
enabled=b;
}
public DbTableCollection GetActions()
{
return actions;
}
public void SetActions(DbTableCollection b)
{
actions=b;
}
public bool HasNoActions()
{
return CollectionUtil.IsListNullOrEmpty(GetActions());
}
public void ReadXml(XElement b)
{
// When the child element is missing, the current actions collection is kept as it is rather than
// cleared.
Name=XmlUtil.GetXAttributeValue(b,ResourceStrings.ResolveString(548613903),true,false);SetEnabled(XmlUtil.GetXAttributeBoolValue(b,ResourceStrings.ResolveString(548582021),false));XElement c=b.Element(ResourceStrings.ResolveString(548582070));if(c!=null){GetActions().LoadFromXml(c);}}
public void WriteXml(XElement b)
{
// The actions element is written even when the collection is empty.
b.Add(XmlUtil.CreateAttribute(ResourceStrings.ResolveString(548613903),Name),XmlUtil.CreateAttribute(ResourceStrings.ResolveString(548582021),GetEnabled()));XElement c=new XElement(ResourceStrings.ResolveString(548582070));b.Add(c);GetActions().SaveToXml(c);}}
