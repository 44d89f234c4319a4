/*
 * Defines an abstract command with a name, a command, a project and a parameter collection, and
 * saves it to and reads it from XML. Save writes the three strings as attributes of an element
 * whose name the caller chooses, and nests the parameters in a child element. Read takes the
 * values back from the same layout. Duplicate chains the two, so a subclass's copy carries
 * whatever its own Save and Read overrides handle.
 */
using Morph.CSContracts;
using Morph.CSContracts.CommandParameters;
using System.IO;
using System.Xml.Linq;

internal abstract partial class CommandBase
    : IXmlPersistable
{
    private string _name = string.Empty;
    private string _project = string.Empty;
    private string _command = string.Empty;
    private CommandParameterCollection _parameters = new();

    protected CommandBase()
    {
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    /// <summary>
    /// The kind of command, by its type.
    /// </summary>
    public virtual string GetTypeKey() => GetType().Name;

    /// <summary>
    /// A copy made by reading what this command saves into a new command of its type.
    /// </summary>
    public virtual CommandBase Duplicate()
    {
        // Passing true lets CreateInstance use a non-public parameterless constructor, such as the
        // protected one here; a subclass without any parameterless constructor fails at this
        // point.
        var copy = (CommandBase)System.Activator.CreateInstance(GetType(), true);
        // The root name given to Save does not matter here, because Read looks only at the
        // attributes and the parameters child.
        copy.Read(Save(nameof(CommandBase)));
        return copy;
    }

    public virtual void Read(XElement? Element)
    {
        Name = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(Element, ConstantStrings.CommandSetNameAttributeName, true, false);
        Command = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(Element, ConstantStrings.CommandSetCommandAttributeName, true, false);
        Project = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(Element, ConstantStrings.CommandSetProjectAttributeName, true, false);

        // Parameters come from the child element named by ConstantStrings.CommandParameters, the
        // same name Save uses for them.
        Parameters.Read(Element.Element(ConstantStrings.CommandParameters));
    }
    public virtual XElement Save(string RootName)
    {
        return new XElement(RootName,
            Morph.CSContracts.Util.XmlUtil.CreateAttribute(ConstantStrings.CommandSetNameAttributeName, this.Name),
            Morph.CSContracts.Util.XmlUtil.CreateAttribute(ConstantStrings.CommandSetCommandAttributeName, Command),
            Morph.CSContracts.Util.XmlUtil.CreateAttribute(ConstantStrings.CommandSetProjectAttributeName, Project),
            Parameters.Save(ConstantStrings.CommandParameters));
    }
}
