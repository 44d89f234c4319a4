using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// How many workflows a task may run at once (an F# union): Unlimited, or NoMoreThan a count.
    /// Its raw form (the API's) is -1 for Unlimited and the count otherwise.
    /// </summary>
    [Serializable]
    public abstract class SimultaneousRuns
    {
        internal SimultaneousRuns()
        {
        }

        public static SimultaneousRuns Unlimited { get; } = new _Unlimited();

        public static SimultaneousRuns NewNoMoreThan(int count) => new NoMoreThan(count);

        public static SimultaneousRuns ParseRaw(int raw) => raw == -1 ? Unlimited : new NoMoreThan(raw);

        public int AsRawValue() => this is NoMoreThan n ? n.count : -1;

        [Serializable]
        internal sealed class _Unlimited : SimultaneousRuns
        {
            public override bool Equals(object obj) => obj is _Unlimited;

            public override int GetHashCode() => 0;
        }
    }

    [Serializable]
    public sealed class NoMoreThan : SimultaneousRuns
    {
        internal readonly int count;

        internal NoMoreThan(int count)
        {
            this.count = count;
        }

        public int Count => this.count;

        public override bool Equals(object obj) => obj is NoMoreThan other && other.count == this.count;

        public override int GetHashCode() => this.count;
    }
}
