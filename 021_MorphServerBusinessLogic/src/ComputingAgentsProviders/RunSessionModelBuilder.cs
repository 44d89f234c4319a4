/*
 * Builds the RunSessionModel that starts a run. It loads the referenced project either from a
 * local file or from the virtual project repository, and rejects it unless it has a valid
 * signature or unsigned projects are allowed. It then picks the startup module and wraps it in the
 * model. For local files the model also carries the project file's last write time in UTC, while
 * virtual projects leave it null. Each step is written to the diagnostic logger, and load failures
 * surface as ProjectNotFoundException.
 */
using Morph.Server.FSLogic.Services;
using Morph.CSContracts;
using System;
using System.IO.Abstractions;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class RunSessionModelBuilder : IRunSessionModelBuilder
    {
        private readonly IFileSystem _fileSystem;
        private readonly IVirtualProjectRepository _virtualProjectRepository;

        public RunSessionModelBuilder(IFileSystem fileSystem, IVirtualProjectRepository virtualProjectRepository)
        {
            _fileSystem = fileSystem;
            _virtualProjectRepository = virtualProjectRepository;
        }

        public RunSessionModel BuildModel(ProjectReference projectReference,
                                          StartupModule startupModule,
                                          bool allowUnsignedProjects,
                                          DiagnosticLogger diagnosticLogger)
        {
            // The null check comes first because every later step writes to this logger.
            if (diagnosticLogger == null)
                throw new ArgumentNullException(nameof(diagnosticLogger));
            diagnosticLogger.WriteString($"Enter {nameof(BuildModel)}");
            diagnosticLogger.WriteString($"AllowUnsignedProjects = {allowUnsignedProjects}");

            (Project project, DateTime? projectFileLastWriteTimeUtc) = RetrieveProject(diagnosticLogger, projectReference);

            // With allowUnsignedProjects false, any verification result other than ValidSignature
            // stops the build; with it true, the signature is not checked at all.
            if (!allowUnsignedProjects && !(project.VerificationResult is CSContracts.ProjectSignatures.ProjectSignatureVerificationResult.ValidSignature))
            {
                diagnosticLogger.WriteString("Unsigned projects are not allowed, but this project has no valid signature.");
                throw new ProjectModifiedException("The project has been modified outside of TordaNix.");
            }

            diagnosticLogger.WriteString("construct Engine.Model for default module");


            // startupModule.name is optional: when it is set, the module with that name is looked
            // up in the project, and otherwise the project's start module is used.
            var module = startupModule.name.Match
                (
                name => project.Modules.FindModule(name),
                () => project.StartModule
                );


            diagnosticLogger.WriteString($"startup module:{module.Name}");
            var engineModel = new RunSessionModel(module)
            {
                ProjectFileLastWriteTimeUtc = projectFileLastWriteTimeUtc
            };
            diagnosticLogger.WriteString($"Engine.Model created");
            diagnosticLogger.WriteString($"Leave {nameof(BuildModel)}");

            return engineModel;
        }

        /// <summary>
        /// Returns null instead of throwing when the path is empty, the file does not exist, or
        /// reading its timestamp fails, so a missing timestamp never aborts a project that already
        /// loaded.
        /// </summary>
        private DateTime? GetProjectFileLastWriteTimeUtcSafe(ProjectReference.LocalFile localFile)
        {
            if (localFile == null)
                throw new ArgumentNullException(nameof(localFile));
            try
            {
                if (!string.IsNullOrEmpty(localFile.ProjectPath) && _fileSystem.File.Exists(localFile.ProjectPath))
                    return _fileSystem.File.GetLastWriteTimeUtc(localFile.ProjectPath);
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the reference by its kind. LocalFile is read from disk, VirtualProjectId is
        /// taken from the repository, and any other kind throws NotSupportedException.
        /// </summary>
        private (Project, DateTime?) RetrieveProject(DiagnosticLogger diagnosticLogger, ProjectReference projectReference)
        {
            if (diagnosticLogger == null)
                throw new ArgumentNullException(nameof(diagnosticLogger));
            if (projectReference == null)
                throw new ArgumentNullException(nameof(projectReference));

            if (projectReference is ProjectReference.LocalFile localFile)
            {
                try
                {
                    var project = new Project();
                    diagnosticLogger.WriteString("load project " + localFile.ProjectPath);
                    project.ReadFile(localFile.ProjectPath, false);

                    // The timestamp is read only after ReadFile succeeds, so it is sought only for
                    // a project that actually loaded.
                    DateTime? projectFileLastWriteTimeUtc = GetProjectFileLastWriteTimeUtcSafe(localFile);
                    return (project, projectFileLastWriteTimeUtc);
                }
                catch (Exception ex)
                {
                    // Only missing-file, missing-directory and access-denied errors become
                    // ProjectNotFoundException with the original message; every other exception is
                    // rethrown unchanged.
                    if (ex is System.IO.FileNotFoundException || ex is UnauthorizedAccessException || ex is System.IO.DirectoryNotFoundException)
                    {
                        throw new ProjectNotFoundException(ex.Message);
                    }
                    else
                        throw;
                }
            }
            else if (projectReference is ProjectReference.VirtualProjectId virtualProject)
            {
                // A false result, which the log message reports as a record not found or expired,
                // ends the build with ProjectNotFoundException.
                if (!_virtualProjectRepository.TryGetAndForget(virtualProject.Value, out var project))
                {
                    diagnosticLogger.WriteString($"load project with projectid={virtualProject.Value} failed : record not found or expired");
                    throw new ProjectNotFoundException($"project with projectid={virtualProject.Value} failed : record not found or expired");
                }
                return (project, null);
            }
            throw new NotSupportedException();
        }
    }
}
