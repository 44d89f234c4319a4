/*
 * Defines a scheduled-job step that runs a Python script. Its settings are kept as properties and
 * persisted as child elements of one nested XML node. Save and Read form a round trip, which
 * CloneForJob uses to copy a step into another job. GetProject turns the settings into a one-table
 * project whose only action calls the script, with the script path wrapped as a path value.
 * Changing ScriptPath raises change notifications for every property derived from it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers;

internal sealed class PythonScriptStep : JobNodeBase
{
    private string _scriptPath = string.Empty;
    public PythonEnvironmentType PythonEnvironmentType { get; set; }
    public string VirtualEnvPath { get; set; } = string.Empty;
    public ScriptLocation WorkingDirectoryMode { get; set; }
    public string WorkingDirectory { get; set; } = string.Empty;
    public string Arguments { get; set; } = string.Empty;
    public bool ConvertStdoutIntoStatusMessages { get; set; }

    public PythonScriptStep(ScheduledJob job) : base(job)
    {
    }

    public override string DisplayName
    {
        get { return ScriptName; }
    }

    public override string DisplayPath
    {
        get { return ScriptPath; }
    }

    public override Type JobParameterType
    {
        get { return typeof(TypedNameValueSetting); }
    }

    public string ScriptName
    {
        // Yields just the file part of the path. For example, "C:\\jobs\\load.py" gives "load.py",
        // and an empty path gives an empty name.
        get { return Path.GetFileName(ScriptPath); }
    }

    public string ScriptPath
    {
        get { return _scriptPath; }
        set
        {
            // The setter raises four notifications because ScriptName, DisplayName and DisplayPath
            // all derive from the path and would otherwise show stale values.
            _scriptPath = value;
            RaisePropertyChanged(PythonScriptPropertyNames.ScriptPath);
            RaisePropertyChanged(PythonScriptPropertyNames.ScriptName);
            RaisePropertyChanged(PythonScriptPropertyNames.DisplayName);
            RaisePropertyChanged(PythonScriptPropertyNames.DisplayPath);
        }
    }

    public override JobNodeBase CloneForJob(ScheduledJob job)
    {
        // The copy is made by serializing and reading back, so the clone gets every persisted
        // setting. The root name "Task" has no effect, since Read only looks at the nested script
        // node.
        var clone = new PythonScriptStep(job);
        clone.Read(Save("Task"));
        return clone;
    }

    /// <summary>
    /// The project that runs the script: one table named after the script, whose Call Python action runs it with the
    /// step's environment, working folder and arguments and gives the script's output as the table (the result table
    /// the run tab expects, ScriptResultTask).
    /// </summary>
    public override Project GetProject()
    {
        var project = new Project();
        var table = new Table(ScriptName);
        // The working-directory mode maps as follows: Other maps to Other, and every other
        // ScriptLocation value maps to the script's own folder.
        table.Actions.Add(new Morph.CSContracts.Actions.CallPythonAction
        {
            ScriptPath = new TypifiedPath(ScriptPath, false),
            Mode = CallPythonMode.ReturnOutput,
            HasSideEffects = true,
            PythonEnvironmentType = PythonEnvironmentType,
            VirtualEnvPath = new TypifiedPath(VirtualEnvPath, true),
            WorkingDirectoryMode = WorkingDirectoryMode == ScriptLocation.Other ? CallPythonWorkingDirectoryMode.Other : CallPythonWorkingDirectoryMode.PythonScript,
            WorkingDirectory = new TypifiedPath(WorkingDirectory, true),
            Arguments = new TypifiedText(Arguments, TypifiedTextType.Text),
            ConvertStdoutIntoStatusMessages = ConvertStdoutIntoStatusMessages,
        });
        // This relies on a new Project already having at least one group in its start module.
        project.StartModule.Groups[0].Tables.Add(table);
        return project;
    }

    public override void Read(XElement e)
    {
        // Each value falls back to a default when it is missing. An unreadable mode falls back to
        // PythonScript. ScriptPath is set through its property, so reading also raises the path
        // notifications.
        XElement pythonScript = e.Element(PythonScriptElementNames.BackupPythonScriptNode);
        ScriptPath = XmlUtil.GetXElementValue(pythonScript, PythonScriptPropertyNames.ScriptPath, string.Empty);
        PythonEnvironmentType = XmlUtil.SafeGetXElementEnumValue<PythonEnvironmentType>(pythonScript, PythonScriptPropertyNames.PythonEnvironmentType, default(PythonEnvironmentType));
        VirtualEnvPath = XmlUtil.GetXElementValue(pythonScript, PythonScriptPropertyNames.VirtualEnvPath, string.Empty);
        WorkingDirectoryMode = XmlUtil.SafeGetXElementEnumValue(pythonScript, "WorkingDirectoryMode", ScriptLocation.PythonScript);
        WorkingDirectory = XmlUtil.GetXElementValue(pythonScript, "WorkingDirectory", string.Empty);
        Arguments = XmlUtil.GetXElementValue(pythonScript, "Arguments", string.Empty);
        ConvertStdoutIntoStatusMessages = XmlUtil.GetXElementBoolValue(pythonScript, "ConvertStdoutIntoStatusMessages", false);
    }

    public override XElement Save(string rootElementName)
    {
        // The element names written here must match those Read looks for, or values saved by one
        // won't load through the other.
        XElement root = new XElement(rootElementName);
        XElement pythonJob = new XElement(PythonScriptElementNames.BackupPythonScriptNode);
        root.Add(pythonJob);
        pythonJob.Add(
            new XElement(PythonScriptPropertyNames.ScriptPath, ScriptPath),
            new XElement(PythonScriptPropertyNames.PythonEnvironmentType, PythonEnvironmentType),
            new XElement(PythonScriptPropertyNames.VirtualEnvPath, VirtualEnvPath),
            new XElement("WorkingDirectoryMode", WorkingDirectoryMode),
            new XElement("WorkingDirectory", WorkingDirectory),
            new XElement("Arguments", Arguments),
            new XElement("ConvertStdoutIntoStatusMessages", ConvertStdoutIntoStatusMessages)
        );
        return root;
    }
}
