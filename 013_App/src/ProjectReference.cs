using Morph.CSContracts;
using System.IO;
using System.Xml.Linq;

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
            RaisePropertyChanged(ConstantStrings.CommandTypeCommandKey);
            RaisePropertyChanged(ConstantStrings.CommandTypeNameKey);
            RaisePropertyChanged(ConstantStrings.CommandTypeProjectKey);
        }
    }
    public string ResultTableName
    {
        get => ResultTableName_;
        set
        {
            ResultTableName_ = value;
            RaisePropertyChanged(ConstantStrings.CommandTypeResultTableName);
        }
    }
    public override void Read(XElement? Element)
    {
        // Element must not be null; a missing path or table name falls back to the empty string.
        var commandElement = Element.Element(ConstantStrings.CommantElementName);
        ProjectPath = Morph.CSContracts.Util.XmlUtil.GetXElementValue(commandElement, ConstantStrings.CommandTypeCommandKey, string.Empty);
        ResultTableName = Morph.CSContracts.Util.XmlUtil.GetXElementValue(commandElement, ConstantStrings.CommandTypeResultTableName, string.Empty);
    }
    public override JobNodeBase CloneForJob(ScheduledJob Job)
    {
        var clone = new ProjectReference(Job);
        clone.Read(Save("Task"));
        return clone;
    }

    public override Project GetProject()
    {
        var project = new Project();
        project.ReadFile(ProjectPath, true);
        return project;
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
