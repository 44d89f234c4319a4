using System;
using System.IO.Abstractions;
using System.Linq;
using System.Xml.Linq;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Scheduler.Converter;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The tasks of a server space with their groups. The order of the groups is kept in a file beside the
    /// task files; the groups themselves are the ones the tasks name.
    /// </summary>
    [Serializable]
    public class ServerJobCollection : SpaceTasks<ServerJob>
    {
        /// <summary>
        /// The file that keeps the order of the groups (not an .xml file, so that it is not read as a task).
        /// </summary>
        public const string GroupsFileName = "taskgroups.config";

        private readonly object sync = new object();
        private SpaceTaskGroups keptGroups;

        public ServerJobCollection(IFileSystem fileSystem, string tasksFolder, JobCollection<ServerJob> jobs, JobBaseConvertationPipeline convertationPipeline)
            : base(fileSystem, tasksFolder, jobs, convertationPipeline)
        {
        }

        /// <summary>
        /// None when the space has no task with that id.
        /// </summary>
        public new FSharpOption<ServerJob> GetJobById(Guid id)
        {
            var job = base.GetJobById(id);
            return job == null ? FSharpOption<ServerJob>.None : FSharpOption<ServerJob>.Some(job);
        }

        /// <summary>
        /// A copy of the task under a new id, not yet added (the clone of the tasks API adds it and then configures
        /// its triggers); None when the space has no task with that id. With includeSchedule the copy keeps what
        /// starts the template by itself, its schedule and its triggers (each under a new hook id, owned by the
        /// copy); without it the copy has neither.
        /// </summary>
        public FSharpOption<ServerJob> BuildFromTemplate(Guid id, bool includeSchedule)
        {
            var template = base.GetJobById(id);
            if (template == null) return FSharpOption<ServerJob>.None;
            var root = template.ToXml().Root;
            root.Element(XName.Get("ID")).Value = Guid.NewGuid().ToString();
            if (includeSchedule)
            {
                foreach (var trigger in root.Element(XName.Get("Triggers")).Elements())
                    trigger.SetAttributeValue(XName.Get("Id"), Guid.NewGuid().ToString("D"));
            }
            else
            {
                root.Element(XName.Get("Schedule")).ReplaceNodes(new NoSchedule().XmlSerialize());
                root.Element(XName.Get("Triggers")).RemoveNodes();
            }
            var copy = BuildEmptyJob();
            copy.LoadXml(new XDocument(root));
            return FSharpOption<ServerJob>.Some(copy);
        }

        public SpaceTaskGroups SpaceTaskGroups
        {
            get
            {
                lock (sync) return KeptGroups.MergeWith(Items);
            }
        }

        public Tuple<ServerJob[], SpaceTaskGroups> GetTasksAndGroups()
        {
            lock (sync) return Tuple.Create(GetTasks(), KeptGroups.MergeWith(Items));
        }

        public SpaceTaskGroups MoveGroupUp(JobGroupName group) => ChangeGroups(new TaskGroupFunctions.MoveGroupUpFunc(group));

        public SpaceTaskGroups MoveGroupDown(JobGroupName group) => ChangeGroups(new TaskGroupFunctions.MoveGroupDownFunc(group));

        /// <summary>
        /// Renames the group and moves its tasks to the new name; returns the groups and the tasks changed.
        /// </summary>
        public Tuple<SpaceTaskGroups, ServerJob[]> RenameGroup(JobGroupName previousName, JobGroupName newName)
        {
            lock (sync)
            {
                var groups = ChangeGroups(new TaskGroupFunctions.RenameGroupFunc(previousName, newName));
                var inGroup = new TaskGroupFunctions.JobInPreviousGroup(previousName);
                var updated = Items.Where(inGroup.Invoke).ToArray();
                foreach (var job in updated)
                {
                    job.Group = FSharpOption<JobGroupName>.Some(newName);
                    UpdateJob(job);
                }
                return Tuple.Create(groups, updated);
            }
        }

        /// <summary>
        /// Removes the group and takes its tasks out of any group; returns whether the group stood, the
        /// groups and the tasks changed.
        /// </summary>
        public Tuple<bool, SpaceTaskGroups, ServerJob[]> DeleteGroup(JobGroupName group)
        {
            lock (sync)
            {
                var hasGroup = new FSharpRef<bool>(false);
                var groups = ChangeGroups(new TaskGroupFunctions.RemoveGroupFunc(group, hasGroup));
                var inGroup = new TaskGroupFunctions.JobInGroup(group);
                var updated = Items.Where(inGroup.Invoke).ToArray();
                foreach (var job in updated)
                {
                    job.Group = FSharpOption<JobGroupName>.None;
                    UpdateJob(job);
                }
                return Tuple.Create(hasGroup.contents, groups, updated);
            }
        }

        public override Exception[] ReloadTasks()
        {
            lock (sync)
            {
                keptGroups = null;
                return base.ReloadTasks();
            }
        }

        private SpaceTaskGroups ChangeGroups(FSharpFunc<SpaceTaskGroups, SpaceTaskGroups> change)
        {
            lock (sync)
            {
                var groups = change.Invoke(KeptGroups.MergeWith(Items));
                FileSystem.Directory.CreateDirectory(TasksFolder);
                FileSystem.File.WriteAllText(GroupsFilePath, groups.ToXml().ToString());
                keptGroups = groups;
                return groups;
            }
        }

        private string GroupsFilePath => FileSystem.Path.Combine(TasksFolder, GroupsFileName);

        private SpaceTaskGroups KeptGroups
        {
            get
            {
                if (keptGroups == null)
                {
                    keptGroups = FileSystem.File.Exists(GroupsFilePath)
                        ? SpaceTaskGroups.FromXml(XElement.Parse(FileSystem.File.ReadAllText(GroupsFilePath)))
                        : SpaceTaskGroups.Empty;
                }
                return keptGroups;
            }
        }
    }
}
