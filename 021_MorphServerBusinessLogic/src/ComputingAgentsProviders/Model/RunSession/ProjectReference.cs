/*
 * Gives two ways to point a run session at a project: a path to a local project file, or the Guid
 * of a project held in memory. Each way is a nested sealed subclass of one abstract base.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession
{
    public abstract class ProjectReference
    {
        protected ProjectReference() { }

        public sealed class LocalFile : ProjectReference
        {
            public string ProjectPath { get; }

            public LocalFile(string projectPath)
            {
                // A null path is rejected here, so ProjectPath is never null.
                ProjectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
            }
        }

        public sealed class VirtualProjectId : ProjectReference
        {
            public Guid Value { get; }

            public VirtualProjectId(Guid projectId) => Value = projectId;
        }
    }
}
