/*
 * Describes one node of an XML schema tree, holding naming data, a kind, fixed and optional flags,
 * and child attribute and element nodes in string-keyed dictionaries, so nodes nest recursively.
 * Both dictionaries start null and must be set before the emptiness check runs.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

internal sealed class SchemaNode
{
    private string name;
    private XName xmlName;
    private string alias;
    private NodeKind kind;
    private bool isFixed;
    private bool isOptional;
    private Dictionary<string, SchemaNode> attributes;
    private Dictionary<string, SchemaNode> elements;
    public SchemaNode()
    {
    }
    public string GetName()
    {
        return name;
    }
    public void SetName(string value)
    {
        name = value;
    }
    public XName GetXmlName()
    {
        return xmlName;
    }
    public void SetXmlName(XName value)
    {
        xmlName = value;
    }
    public string GetAlias()
    {
        return alias;
    }
    public void SetAlias(string value)
    {
        alias = value;
    }
    public NodeKind GetKind()
    {
        return kind;
    }
    public void SetKind(NodeKind value)
    {
        kind = value;
    }
    public bool GetIsFixed()
    {
        return isFixed;
    }
    public void SetIsFixed(bool value)
    {
        isFixed = value;
    }
    public bool GetIsOptional()
    {
        return isOptional;
    }
    public void SetIsOptional(bool value)
    {
        isOptional = value;
    }
    public Dictionary<string, SchemaNode> GetAttributes()
    {
        return attributes;
    }
    public void SetAttributes(Dictionary<string, SchemaNode> value)
    {
        attributes = value;
    }
    public Dictionary<string, SchemaNode> GetElements()
    {
        return elements;
    }
    public void SetElements(Dictionary<string, SchemaNode> value)
    {
        elements = value;
    }
    /// <summary>
    /// A node is an empty leaf only with no child elements, no attributes and no fixed flag; a null
    /// dictionary throws here.
    /// </summary>
    public bool IsEmptyLeaf()
    {
        return !elements.Any() && !attributes.Any() && !GetIsFixed();
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is Excluded, or Default and optional at once; an
    /// optional node of any other kind is kept.
    /// </summary>
    public bool ShouldSkip()
    {
        return GetKind() == NodeKind.Excluded || GetKind() == NodeKind.Default && GetIsOptional();
    }
}
