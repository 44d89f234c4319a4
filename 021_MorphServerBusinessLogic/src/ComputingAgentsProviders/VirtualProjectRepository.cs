/*
 * Keeps uploaded projects in a TTL dictionary, each under a fresh Guid, for fifteen minutes.
 * Upload reads the stream into a new Project and stores it. TryGetAndForget hands a project out by
 * removing it, so a second lookup with the same Guid fails.
 */
using Morph.CSContracts;
using Morph.Server.FSLogic.Interfaces;
using System;
using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class VirtualProjectRepository : IVirtualProjectRepository
    {
        private readonly ITTLConcurrentDictionary<Guid, Project> _dictionary;
        private readonly TimeSpan _defaultProjectTtl = TimeSpan.FromMinutes(15.0);

        public VirtualProjectRepository(ITTLConcurrentDictionary<Guid, Project> dictionary)
        {
            _dictionary = dictionary;     
        }

        public Guid Upload(Stream projectStream)
        {
            // ReSharper disable ExceptionNotDocumented
            if (projectStream == null) throw new ArgumentNullException(nameof(projectStream));
            // ReSharper restore ExceptionNotDocumented

            var project = new Project();
            // The whole project is read from the stream before it is stored, so a read failure
            // throws and nothing is added.
            project.ReadStream(projectStream, null, false);
            return AddProject(project);
        }

        private Guid AddProject(Project project)
        {
            // ReSharper disable ExceptionNotDocumented
            if (project == null) throw new ArgumentNullException(nameof(project));
            // ReSharper restore ExceptionNotDocumented

            var projectId = Guid.NewGuid();
            // The expiry is fixed when the project is added. For example, a project uploaded now
            // can be taken until fifteen minutes from now.
            _dictionary.AddOrUpdate(projectId, project, DateTime.UtcNow.Add(_defaultProjectTtl));
            return projectId;
        }

        /// <summary>
        /// Removing on read means each uploaded project can be taken by only one caller.
        /// </summary>
        public bool TryGetAndForget(Guid projectId, out Project project)
            => _dictionary.TryRemoveItem(projectId, out project);
    }
}
