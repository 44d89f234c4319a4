/*
 * Provides the shared state of every condition tree node: negation, selection, an optional user
 * note and the link to the parent group. Subclasses supply validation, cloning, display text and
 * documentation. Only negation and note are persisted to XML and compared in Equals; selection and
 * the parent link are neither saved nor compared.
 */
using System.Text;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public abstract class ConditionTreeItem : IXmlPersistable
{
	public abstract void CollectParameterNames(List<string> names);

	public abstract void Validate(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset);

	public abstract void ValidateCompatibility(ErrorCollection res);

	public abstract ConditionTreeItem Clone();

	public abstract string DisplayName { get; }

    public abstract void GenerateDocumentation(StringBuilder sb);

    private bool isNegated;
    private bool isSelected;
    private string userNote = string.Empty;
    private ConditionGroup parentGroup;

    public ConditionTreeItem()
    {
    }

    public bool IsNegated
    {
        get { return this.isNegated; }
        set { this.isNegated = value; }
    }

    public bool IsSelected
    {
        get { return this.isSelected; }
        set { this.isSelected = value; }
    }

    public ConditionGroup ParentGroup
    {
	    get { return this.parentGroup; }
	    set { this.parentGroup = value; }
    }

    public string Note
    {
	    get { return this.userNote; }
	    set { this.userNote = value; }
    }

    public virtual void Read(XElement data)
    {
	    // A missing IsNegated attribute reads as false, matching Save, which writes the attribute
	    // only when it is true.
	    IsNegated = data.GetXAttributeBoolValue("IsNegated", false);
	    Note = data.GetXAttributeValue("Note", true, false);
    }

    public virtual XElement Save(string name)
    {
	    var element = new XElement(name);
	    if (IsNegated)
		    element.Add(XmlUtil.CreateAttribute("IsNegated", IsNegated));

	    element.AddStringAttributeIfNotEmpty("Note", this.Note, false);
        return element;
    }

    /// <summary>
    /// Compares only negation and note; ConditionToken adds its column and condition on top.
    /// </summary>
    public virtual bool Equals(ConditionTreeItem other)
    {
		if (other == null)
			return false;

		return IsNegated == other.IsNegated && Note == other.Note;
    }
}
