/*
 * Wraps an XML configuration document held in memory. Entries are functions_node elements directly
 * under functions_tree, matched by their name attribute and numbered by an integer id attribute.
 * Values are function_tree_element elements found anywhere in the document. Instances come only
 * from Load or LoadFromPath. Adds, renames and updates change only the in-memory tree until Save
 * or UpdateAndSave writes the file. Element names use the root's namespace, and description
 * attributes use the namespace bound to the xsi prefix.
 */
using System;
using System.Linq;
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class ConfigXmlDocument
{

    /// <summary>
    /// path to the XML file
    /// </summary>
    private string path;
    /// <summary>
    /// XML document loaded from the file; this object needs to be saved explicitly
    /// </summary>
    private XDocument xmlDoc;
    /// <summary>
    /// XML namespace of the root element
    /// </summary>
    private XNamespace ns;
    /// <summary>
    /// XML namespace bound to the "xsi" prefix of the root element
    /// </summary>
    private XNamespace nsx;
    /// <summary>
    /// XML element holding the entries
    /// </summary>
    private XElement functionsTree;
    /// <summary>
    /// XML element holding the values; created when the first value is added
    /// </summary>
    private XElement functionsNodes;


    /// <summary>
    /// A functions_tree element in the root's namespace is required, and First throws when there is
    /// none. functions_nodes may be absent; AddValue creates it when needed.
    /// </summary>
    private ConfigXmlDocument(string path, XDocument xmlDoc)
    {
        if (path == null)
        {
            throw new ArgumentNullException("path");
        }
        if (xmlDoc == null)
        {
            throw new ArgumentNullException("xmlDoc");
        }
        this.path = path;
        this.xmlDoc = xmlDoc;
        ns = xmlDoc.Root.Name.Namespace;
        nsx = xmlDoc.Root.GetNamespaceOfPrefix("xsi");
        functionsTree = xmlDoc.Descendants(ns + "functions_tree").First();
        functionsNodes = xmlDoc.Descendants(ns + "functions_nodes").FirstOrDefault();
    }

    public string GetNamespaceName()
    {
        return this.ns.NamespaceName;
    }

    /// <summary>
    /// Loads the file that the table manager's source currently points at.
    /// </summary>
    public static ConfigXmlDocument Load(TableManager agoAutoExecFunctionCall)
    {
        if (agoAutoExecFunctionCall == null)
        {
            throw new ArgumentNullException("agoAutoExecFunctionCall");
        }
        return LoadFromPath(agoAutoExecFunctionCall.Source.GetCurrentFile());
    }

    public static ConfigXmlDocument LoadFromPath(string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException("path");
        }
        return new ConfigXmlDocument(path, XDocument.Load(path));
    }

    /// <summary>
    /// Writes the XML document back to its file.
    /// </summary>
    public void Save()
    {
        XmlHelpers.SaveXml(path, this.xmlDoc);
    }

    /// <summary>
    /// Throws when the id attribute is missing or not an integer, e.g. 12 parses to 12 while x
    /// throws.
    /// </summary>
    public static int ReadIdAttribute(XElement agoElement)
    {
        XAttribute idAttr = agoElement.Attribute("id");
        if (idAttr == null)
        {
            throw new Exception("XML element is without ID: " + agoElement.ToString() +
                                "; hint: the element should have an attribute 'id' (integer value).");
        }

        int id = 0;
        if (!Int32.TryParse(idAttr.Value, out id))
        {
            throw new Exception("XML element is without ID: " + agoElement.ToString() +
                                "; hint: the element should have an attribute 'id' with an integer value.");
        }
        return id;
    }

    /// <summary>
    /// Returns the largest id among the entries.
    /// </summary>
    public int GetMaxId()
    {
        // Returns 0 when there are no entries, so the first added entry gets id 1.
        return functionsTree.Elements(ns + "functions_node").Max(FunctionNode => (int?)ReadIdAttribute(FunctionNode)) ?? 0;
    }

    /// <summary>
    /// Searches only functions_node children of functions_tree by their name attribute;
    /// SingleOrDefault returns null for no match and throws when two nodes share the name.
    /// </summary>
    public XElement FindEntry(string id)
    {
        if (id == null)
        {
            throw new ArgumentNullException("id");
        }
        return functionsTree.Elements(ns + "functions_node").SingleOrDefault(functionNode => XmlUtil.GetXAttributeValue(functionNode, "name", true, false) == id);
    }

    public bool HasEntry(string id)
    {
        return FindEntry(id) != null;
    }

    /// <summary>
    /// If id names an entry, id itself is returned as a plain name. Otherwise the single value
    /// element with that name supplies the name, parsed from its text as a qualified name. If
    /// neither exists, or the value name is duplicated, the method throws.
    /// </summary>
    public void GetValue(string id, out string name, out bool isVariableName)
    {
        if (this.HasEntry(id))
        {
            name = id;
            isVariableName = false;
            return;
        }
        else
        {
            XElement functions_node_tree_element = FindSingleEntry(id);
            if (functions_node_tree_element != null)
            {
                name = NamedDatasetDefinition.ParseQualifiedName(functions_node_tree_element.Value);
                isVariableName = true;
                return;
            }
        }

        throw new Exception("Null-reference exception in TryGetNameOrDescriptionOrFormula()! No variable name could be found for the id = " + id +
                            "; functionsTree.ToString() is: ");
    }

    /// <summary>
    /// On a miss, name and desc are null and is_linked is true. On a hit, name is taken from the
    /// node's id attribute, not its name attribute, and desc from the xsi raw_desc attribute.
    /// is_linked is set when the linked value is "1" or "true". The node must carry both id and
    /// raw_desc, or .Value throws.
    /// </summary>
    public bool TryGetEntry(string id, out string name, out string desc, out bool is_linked)
    {
        XElement funcNode = FindEntry(id);
        if (funcNode == null)
        {
            name = null;
            desc = null;
            is_linked = true;
            return false;
        }

        name = funcNode.Attribute("id").Value;
        desc = funcNode.Attribute(nsx + "raw_desc").Value;
        string fLinked = XmlUtil.GetXAttributeValue(funcNode, "linked", true, false);
        is_linked = HelperUtil.IsOneOf(fLinked, new object[] { "1", "true" });
        return true;
    }

    /// <summary>
    /// Returns the xsi raw_desc text of the named entry, or null when no entry has that name.
    /// </summary>
    public string GetAttributeValue(string id)
    {
        XElement funcNode = FindEntry(id);
        if (funcNode == null)
        {
            return null;
        }
        return funcNode.Attribute(nsx + "raw_desc").Value;
    }

    public string GetAttributeValueFlagged(string id, bool xx)
    {
        XElement funcNode = FindEntry(id);
        if (funcNode == null)
        {
            return null;
        }
        return funcNode.Attribute(nsx + "raw_desc").Value;
    }

    /// <summary>
    /// Searches the whole document, not only functions_tree; the result is empty when nothing
    /// matches.
    /// </summary>
    public XElement[] FindAllEntries(string id)
    {
        if (id == null)
        {
            throw new ArgumentNullException("id");
        }
        return xmlDoc.Descendants(ns + "function_tree_element").Where(t => XmlUtil.GetXAttributeValue(t, "name", true, false) == id).ToArray();
    }

    public bool HasAnyMatch(string id)
    {
        return this.FindAllEntries(id).Length > 0;
    }

    public XElement[] GetAllEntries(string id)
    {
        return this.FindAllEntries(id);
    }

    /// <summary>
    /// Returns null for no match and throws when the name occurs more than once, so callers get at
    /// most one element.
    /// </summary>
    public XElement FindSingleEntry(string id)
    {
        XElement[] functions_tree_elements = this.FindAllEntries(id);
        if (functions_tree_elements.Length == 0)
        {
            return null;
        }
        if (functions_tree_elements.Length > 1)
        {
            throw new Exception(@"The morph functions tree is malformed: there are more than one tree elements with id = """ + StringUtil.InDoubleQuotes(id) + @"""" +
                "; hint: the functions tree should not have more than one element with the same id.");
        }
        return functions_tree_elements[0];
    }

    public bool HasAnyEntry(string id)
    {
        return this.GetAllEntries(id).Length > 0;
    }

    /// <summary>
    /// Refuses a name that an entry already uses. The new node's id is one more than the largest
    /// existing id, e.g. ids 3 and 7 give 8. The node is appended but not saved.
    /// </summary>
    public void AddEntry(string id, string nm)
    {
        if (HasEntry(id))
        {
            throw new Exception(String.Format("morph functions node element with id = {0} is already defined!", id));
        }
        int max_id = GetMaxId() + 1;
        XElement nodeElement = new XElement(ns + "functions_node", new XAttribute("name", id), new XAttribute(nsx + "raw_desc", nm), new XAttribute("id", max_id));
        functionsTree.Add(nodeElement);
    }

    public void RenameFirstEntry(string nm)
    {
        if (nm == null)
        {
            throw new ArgumentNullException("nm");
        }
        // Descendants renames the first functions_node at any depth below functions_tree, in
        // document order; First throws when there is none.
        functionsTree.Descendants(ns + "functions_node").First().Attribute("name").Value = nm;
    }

    public void AddValue(NamedDatasetDefinition functionTreeElementProperties)
    {
        // Throws when a value element with this name already exists anywhere in the document.
        if (HasAnyEntry(functionTreeElementProperties.GetName()))
        {
            throw new Exception(String.Format(@"In XML document is not defined functions node with ""id"" = ""{0}""!", functionTreeElementProperties.GetName()));
        }
        // The container is created on first use and placed directly after functions_tree.
        if (functionsNodes == null)
        {
            functionsNodes = new XElement(ns + "functions_nodes");
            functionsTree.AddAfterSelf(functionsNodes);
        }
        functionsNodes.Add(functionTreeElementProperties.ToXml(ns));
    }

    public void UpdateValue(NamedDatasetDefinition functionTreeElementProperties)
    {
        XElement functionTreeElement = FindSingleEntry(functionTreeElementProperties.GetName());
        if (functionTreeElement == null)
        {
            throw new Exception(@"In XML document is not defined functions node with ""id"" = """ + functionTreeElementProperties.GetName() + @"""!");
        }
        // Setting Value replaces the element's whole content with the new text.
        functionTreeElement.Value = functionTreeElementProperties.GetValue();
    }

    public void UpdateAndSave(NamedDatasetDefinition functionTreeElementProperties)
    {
        // The update runs first, so a missing or duplicated name throws before anything is
        // written.
        this.UpdateValue(functionTreeElementProperties);
        this.Save();
    }
}
