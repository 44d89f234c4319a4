using System;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// Names a space: its id (the folder name its jobs are kept under) and its display name.
    /// </summary>
    [Serializable]
    public sealed class SpaceRef : IEquatable<SpaceRef>
    {
        internal string spaceId;
        internal string spaceName;

        public SpaceRef(string spaceId, string spaceName)
        {
            this.spaceId = spaceId;
            this.spaceName = spaceName;
        }

        public string SpaceId => spaceId;
        public string SpaceName => spaceName;

        public bool Equals(SpaceRef other) => other is not null && string.Equals(spaceId, other.spaceId) && string.Equals(spaceName, other.spaceName);
        public override bool Equals(object obj) => obj is SpaceRef other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(spaceId, spaceName);
        public override string ToString() => $"{spaceName} ({spaceId})";
    }

    /// <summary>
    /// A space the scheduler runs the jobs of. The tasks are None until the space has them.
    /// </summary>
    [Serializable]
    public class SpaceBase
    {
        internal SpaceRef spaceRef;
        internal FSharpOption<SpaceTasksBase> _spaceTask;

        public SpaceBase(SpaceRef spaceRef, SpaceTasksBase spaceTasks)
        {
            this.spaceRef = spaceRef;
            _spaceTask = spaceTasks == null ? null : FSharpOption<SpaceTasksBase>.Some(spaceTasks);
        }

        public SpaceRef SpaceRef => spaceRef;
        public string Name => spaceRef.spaceName;
        public FSharpOption<SpaceTasksBase> SpaceTasks => _spaceTask;
    }
}
