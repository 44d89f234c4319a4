using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.ModelDependencies
{
    /// <summary>
    /// One action that depends on something, and how (reads from it, calls it, ...).
    /// </summary>
    public sealed class ActionDependencyKind
    {
        public ActionDependencyKind(ActionBase action, DependencyKind kind)
        {
            Action = action;
            Kind = kind;
        }

        public ActionBase Action { get; }

        public DependencyKind Kind { get; }
    }

    /// <summary>
    /// Something of a project or beside it that actions depend on (a table, group, called module or project,
    /// data connector, external program or path), with the actions that depend on it.
    /// </summary>
    public abstract class ModelDependency
    {
        protected ModelDependency(ActionDependencyKind[] usedFrom)
        {
            UsedFrom = usedFrom ?? new ActionDependencyKind[0];
        }

        public abstract string Name { get; }

        public ActionDependencyKind[] UsedFrom { get; }

        public IEnumerable<ActionBase> Actions => UsedFrom.Select(u => u.Action);

        public override string ToString() => Name;
    }

    /// <summary>
    /// A table that actions of other tables take input from.
    /// </summary>
    public sealed class TableDependency : ModelDependency
    {
        public TableDependency(Table table, ActionDependencyKind[] kinds) : base(kinds)
        {
            Table = table;
        }

        public Table Table { get; }

        public ActionDependencyKind[] ActionDependencyKinds => UsedFrom;

        public override string Name => Table?.Name ?? string.Empty;
    }

    /// <summary>
    /// A group whose tables actions of other groups take input from.
    /// </summary>
    public sealed class GroupDependency : ModelDependency
    {
        public GroupDependency(Group group, ActionDependencyKind[] kinds) : base(kinds)
        {
            Group = group;
        }

        public Group Group { get; }

        public ActionDependencyKind[] ActionDependencyKinds => UsedFrom;

        public override string Name => Group?.Name ?? string.Empty;
    }

    /// <summary>
    /// A module or project that actions call; FullName is the called project's file path or the module name.
    /// </summary>
    public sealed class CallDependency : ModelDependency
    {
        public CallDependency(string unitName, string fullName, CallableUnitDefinition callableUnitDefinition, ActionDependencyKind[] calledFrom, bool isExplicitModuleName)
            : base(calledFrom)
        {
            UnitName = unitName ?? string.Empty;
            FullName = fullName ?? string.Empty;
            CallableUnitDefinition = callableUnitDefinition;
            IsExplicitModuleName = isExplicitModuleName;
        }

        public string UnitName { get; }

        public string FullName { get; }

        public CallableUnitDefinition CallableUnitDefinition { get; }

        public ActionDependencyKind[] CalledFrom => UsedFrom;

        public bool IsExplicitModuleName { get; }

        public override string Name => UnitName;
    }

    /// <summary>
    /// A data connector that actions use, shared or defined in the project; Connector is null when no connector of
    /// that name is found.
    /// </summary>
    public sealed class ConnectorDependency : ModelDependency
    {
        private readonly string name;

        public ConnectorDependency(string name, DataConnectorDefinition dataConnectorDefinition, ActionDependencyKind[] usedFrom, bool isShared, DataConnectorBase connector)
            : base(usedFrom)
        {
            this.name = name ?? string.Empty;
            DataConnectorDefinition = dataConnectorDefinition;
            IsShared = isShared;
            Connector = connector;
        }

        public DataConnectorDefinition DataConnectorDefinition { get; }

        public bool IsShared { get; }

        public DataConnectorBase Connector { get; }

        /// <summary>Whether the connector is named by a parameter (the dependency list then shows the parameter).</summary>
        public bool DefinedByParameter => DataConnectorDefinition?.Type == DataConnectorDefinitionType.Parameter;

        public override string Name => name;
    }

    /// <summary>
    /// How the path of an external program is given.
    /// </summary>
    public enum ProgramPathType
    {
        Path,
        Parameter,
        FirstValue
    }

    /// <summary>
    /// An external program that actions run: the path as given, and as resolved (FullPath).
    /// </summary>
    public sealed class ProgramDependency : ModelDependency
    {
        public ProgramDependency(string programPath, string fullPath, ActionDependencyKind[] usedFrom, ProgramPathType pathType)
            : base(usedFrom)
        {
            ProgramPath = programPath ?? string.Empty;
            FullPath = fullPath ?? string.Empty;
            PathType = pathType;
        }

        public string ProgramPath { get; }

        public string FullPath { get; }

        public ProgramPathType PathType { get; }

        /// <summary>The full path of the program (the name the dependency list opens it by).</summary>
        public string FullName => FullPath;

        /// <summary>Whether the program's full path is known, so that the dependency list can show the file.</summary>
        public bool HasPath => !string.IsNullOrEmpty(FullPath);

        public override string Name => ProgramPath;

        public static ProgramPathType ConvertPathType(TypifiedPathType type)
        {
            switch (type)
            {
                case TypifiedPathType.Parameter: return ProgramPathType.Parameter;
                case TypifiedPathType.FirstValue: return ProgramPathType.FirstValue;
                default: return ProgramPathType.Path;
            }
        }
    }

    /// <summary>
    /// A file or folder path that actions read or write.
    /// </summary>
    public sealed class PathDependency : ModelDependency
    {
        public PathDependency(string path, ActionDependencyKind[] usedFrom) : base(usedFrom)
        {
            Path = path ?? string.Empty;
        }

        /// <summary>
        /// The dependency on the path an action evaluated (the engine groups the actions by it); it shows the absolute
        /// path, or the configured first part where no absolute path was evaluated.
        /// </summary>
        public PathDependency(PathInfo pathInfo, ActionDependencyKind[] usedFrom)
            : this(string.IsNullOrEmpty(pathInfo.AbsolutePath) ? pathInfo.FirstPartDefinition?.ConfigPath : pathInfo.AbsolutePath, usedFrom)
        {
            PathInfo = pathInfo;
        }

        public string Path { get; }

        /// <summary>The evaluated path (absolute path, configured parts, file or folder) the dependency lists open.</summary>
        public PathInfo PathInfo { get; }

        public override string Name => Path;
    }
}
