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

        public bool Equals(ModuleLocation other)
        {
            return other != null && other.GetType() == GetType() && ProjectPath == other.ProjectPath && ModuleName == other.ModuleName && Description == other.Description;
        }

        public override bool Equals(object obj) => Equals(obj as ModuleLocation);

        public override int GetHashCode() => HashCode.Combine(ProjectPath, ModuleName, Description);
    }
}
