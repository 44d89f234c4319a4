using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The project module a run starts with; None starts the project's default module. Single-case F#
    /// union shape (NewStartupModule, name), with structural equality.
    /// </summary>
    [Serializable]
    public sealed class StartupModule : IEquatable<StartupModule>, IStructuralEquatable
    {
        internal readonly FSharpOption<string> _name;

        internal StartupModule(FSharpOption<string> name)
        {
            _name = name;
        }

        public static StartupModule NewStartupModule(FSharpOption<string> name) => new StartupModule(name);

        /// <summary>
        /// The project's default module.
        /// </summary>
        public static StartupModule Default() => new StartupModule(FSharpOption<string>.None);

        /// <summary>
        /// True for the default startup module (no module named).
        /// </summary>
        public bool IsDefault() => _name == null;

        public FSharpOption<string> name => _name;

        public int Tag => 0;

        public bool Equals(StartupModule obj) => obj is not null && Equals(_name, obj._name);

        public override bool Equals(object obj) => obj is StartupModule other && Equals(other);

        public bool Equals(object other, IEqualityComparer comparer) => Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public int GetHashCode(IEqualityComparer comparer) => GetHashCode();

        public override string ToString() => _name == null ? "StartupModule None" : "StartupModule (Some \"" + _name.Value + "\")";
    }
}
