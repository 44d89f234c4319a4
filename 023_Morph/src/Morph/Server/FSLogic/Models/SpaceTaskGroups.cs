using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The task groups of a space in their order (an F# record): each group a task of the space names, the
    /// order kept as the users set it. Every change gives a new value.
    /// </summary>
    [Serializable]
    public sealed class SpaceTaskGroups
    {
        /// <summary>
        /// The version written on the stored groups (set by TaskGroupFunctions).
        /// </summary>
        internal static int version;

        internal static int InitStage;

        static SpaceTaskGroups()
        {
            // Touching the functions' static field runs their initializer, which sets the fields above.
            TaskGroupFunctions.SharedMarker = 0;
            _ = TaskGroupFunctions.SharedMarker;
        }

        public SpaceTaskGroups(JobGroupName[] groups)
        {
            this.Groups = groups;
        }

        public static SpaceTaskGroups Empty => new SpaceTaskGroups(Array.Empty<JobGroupName>());

        public JobGroupName[] Groups { get; }

        public bool Exists(JobGroupName group) => Groups.Any(new TaskGroupFunctions.GroupEqualityTest(group).Invoke);

        public SpaceTaskGroups Remove(JobGroupName group) =>
            new SpaceTaskGroups(Groups.Where(new TaskGroupFunctions.GroupInequalityTest(group).Invoke).ToArray());

        public SpaceTaskGroups Rename(JobGroupName previousName, JobGroupName newName)
        {
            var matcher = new TaskGroupFunctions.PreviousGroupMatcher(previousName);
            return new SpaceTaskGroups(Groups.Select(x => matcher.Invoke(x) ? newName : x).ToArray());
        }

        /// <summary>
        /// The group changes place with the one before it; the first group stays first.
        /// </summary>
        public SpaceTaskGroups MoveUp(JobGroupName group)
        {
            int idx = Array.FindIndex(Groups, new TaskGroupFunctions.GroupEqualityCheck(group).Invoke);
            return idx <= 0 ? this : Swap(idx - 1, idx);
        }

        /// <summary>
        /// The group changes place with the one after it; the last group stays last.
        /// </summary>
        public SpaceTaskGroups MoveDown(JobGroupName group)
        {
            int idx = Array.FindIndex(Groups, new TaskGroupFunctions.GroupEqualityProbe(group).Invoke);
            return idx < 0 || idx == Groups.Length - 1 ? this : Swap(idx, idx + 1);
        }

        private SpaceTaskGroups Swap(int first, int second)
        {
            var groups = (JobGroupName[])Groups.Clone();
            (groups[first], groups[second]) = (groups[second], groups[first]);
            return new SpaceTaskGroups(groups);
        }

        public bool IsTheSame(SpaceTaskGroups other) => other != null && Groups.SequenceEqual(other.Groups);

        /// <summary>
        /// The groups the tasks name now: the kept groups still named, in their kept order, then the groups
        /// new to the list in the order of the tasks.
        /// </summary>
        public SpaceTaskGroups MergeWith(IEnumerable<ServerJob> jobs)
        {
            var survived = Groups.Distinct().ToDictionary(x => x, x => false);
            var named = jobs.Select(TaskGroupFunctions.JobGroupSelector.Instance.Invoke)
                .Select(TaskGroupFunctions.OptionIdentity.Instance.Invoke)
                .Where(x => x != null)
                .Select(x => x.Value)
                .Distinct()
                .ToArray();
            var filter = new TaskGroupFunctions.SurvivorFilter(survived);
            var newGroups = named.Select(filter.Invoke).Where(x => x != null).Select(x => x.Value).ToArray();
            var merged = new TaskGroupFunctions.MergedGroupSequence(Groups.Distinct().ToArray(), survived, newGroups, null, null, 0, null);
            return new SpaceTaskGroups(merged.ToArray());
        }

        public XElement ToXml()
        {
            var root = Helper.xaddattr<int>("version", version, new XElement(XName.Get("TaskGroups")));
            for (int idx = 0; idx < Groups.Length; idx++)
            {
                root.Add(TaskGroupFunctions.GroupXmlBuilder.Instance.Invoke(idx, Groups[idx]));
            }
            return root;
        }

        public static SpaceTaskGroups FromXml(XElement root) =>
            new SpaceTaskGroups(root.Elements(XName.Get("Group"))
                .Select(TaskGroupFunctions.GroupXmlParser.Instance.Invoke)
                .OrderBy(TaskGroupFunctions.TupleOrderSelector.Instance.Invoke)
                .Select(TaskGroupFunctions.TupleGroupSelector.Instance.Invoke)
                .ToArray());
    }

    /// <summary>
    /// A task group operation that can't be done; the web console reports its message on the group value.
    /// </summary>
    [Serializable]
    public class TaskGroupsException : Exception
    {
        public TaskGroupsException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class TaskGroupNotFoundException : TaskGroupsException
    {
        public TaskGroupNotFoundException() : base("Task group not found")
        {
        }
    }

    [Serializable]
    public class TaskGroupWithTheSameNameAlreadyExistsException : TaskGroupsException
    {
        public TaskGroupWithTheSameNameAlreadyExistsException() : base("Task group with the same name already exists")
        {
        }
    }
}
