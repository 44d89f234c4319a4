using System;

namespace Morph.CSContracts.Locations
{
    /// <summary>
    /// A module of a project file.
    /// </summary>
    public class ModuleLocation : NavigableLocation, IEquatable<ModuleLocation>
    {
        public ModuleLocation(string projectPath, string moduleName) : base(projectPath)
        {
            ModuleName = moduleName ?? string.Empty;
        }

        public ModuleLocation(Module module) : this(module?.Project?.FilePath, module?.Name)
        {
        }

        public string ModuleName { get; }

        public override string Description => "module " + ModuleName;

        /// <summary>
        /// The module of this name in the given project; null when the project has none of that name.
        /// </summary>
        public Module FindModule(Project project) => project?.Modules?.FindModule(ModuleName);

        public bool Equals(ModuleLocation other)
        {
            return other != null && other.GetType() == GetType() && ProjectPath == other.ProjectPath && ModuleName == other.ModuleName && Description == other.Description;
        }

        public override bool Equals(object obj) => Equals(obj as ModuleLocation);

        public override int GetHashCode() => HashCode.Combine(ProjectPath, ModuleName, Description);
    }
}
