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

    public abstract string GetTypeKey();
    public abstract CommandBase Duplicate();

    public System.Windows.Media.ImageSource Image { get; private set; }

    /// <summary>
    /// Name, command and project come from attributes; Element must not be null, because its
    /// parameters child is read directly.
    /// </summary>
    public virtual void Read(XElement? Element)
    {
        Name = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(Element, ConstantStrings.CommandSetNameAttributeName, true, false);
        Command = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(Element, ConstantStrings.CommandSetCommandAttributeName, true, false);
        Project = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(Element, ConstantStrings.CommandSetProjectAttributeName, true, false);

        Parameters.Read(Element.Element(ConstantStrings.CommandParameters));
    }
    /// <summary>
    /// Writes the same three attributes and parameters child that Read expects, so a saved command
    /// reads back.
    /// </summary>
    public virtual XElement Save(string RootName)
    {
        return new XElement(RootName,
            Morph.CSContracts.Util.XmlUtil.CreateAttribute(ConstantStrings.CommandSetNameAttributeName, this.Name),
            Morph.CSContracts.Util.XmlUtil.CreateAttribute(ConstantStrings.CommandSetCommandAttributeName, Command),
            Morph.CSContracts.Util.XmlUtil.CreateAttribute(ConstantStrings.CommandSetProjectAttributeName, Project),
            Parameters.Save(ConstantStrings.CommandParameters));
    }
}
/// <summary>
/// A scheduled-job node that points at a project file and names its result table.
/// </summary>
internal sealed class ProjectReference
    : JobNodeBase
{
    private string ProjectPath_ = string.Empty;
    private string ResultTableName_ = string.Empty;

    public ProjectReference(ScheduledJob Job) : base(Job)
    {
    }
    public override string DisplayName => ProjectName;
    public override string DisplayPath => ProjectPath;
    /// <summary>
    /// File name without folder or extension, e.g. reports\Sales.mproj gives Sales.
    /// </summary>
    public string ProjectName => Path.GetFileNameWithoutExtension(ProjectPath);
    public string ProjectPath
    {
        get => ProjectPath_;
        // A new path also changes the shown name and project, so all three keys are notified.
        set
        {
            ProjectPath_ = value;
            NotifyEvent(ConstantStrings.CommandTypeCommandKey);
            NotifyEvent(ConstantStrings.CommandTypeNameKey);
            NotifyEvent(ConstantStrings.CommandTypeProjectKey);
        }
    }
    public string ResultTableName
    {
        get => ResultTableName_;
        set
        {
            ResultTableName_ = value;
            NotifyEvent(ConstantStrings.CommandTypeResultTableName);
        }
    }
    public override void Read(XElement? Element)
    {
        // Element must not be null; a missing path or table name falls back to the empty string.
        var commandElement = Element.Element(ConstantStrings.CommantElementName);
        ProjectPath = Morph.CSContracts.Util.XmlUtil.GetXElementValue(commandElement, ConstantStrings.CommandTypeCommandKey, string.Empty);
        ResultTableName = Morph.CSContracts.Util.XmlUtil.GetXElementValue(commandElement, ConstantStrings.CommandTypeResultTableName, string.Empty);
    }
    public override XElement Save(string RootName)
    {
        // The shape is root, then the command element, then the path and result-table children, as
        // Read expects.
        var element = new XElement(RootName);
        var commandElement = new XElement(ConstantStrings.CommantElementName);

        element.Add(commandElement);
        commandElement.Add
        (
            new XElement(ConstantStrings.CommandTypeCommandKey, ProjectPath),
            new XElement(ConstantStrings.CommandTypeResultTableName, ResultTableName)
        );

        return element;
    }
}
