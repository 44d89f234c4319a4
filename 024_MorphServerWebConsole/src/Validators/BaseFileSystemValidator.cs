/*
 * Provides async checks of folder and file paths on an agent file system, recording errors in a
 * caller-owned dictionary from field to message. Each check stops at its first failure in this
 * order: blank value, relative path, then existence or writability queried through
 * IAgentFileSystem with CancellationToken.None. Messages are assigned by index, so they replace
 * any message already stored for the field. Optional postValidation callbacks run only after the
 * built-in checks pass, and a non-blank return value becomes the field's error.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Threading;

namespace Morph.Server.WebConsole.Validators
{
    public abstract class BaseFileSystemValidator : BaseValidator
    {
        private readonly IAgentFileSystem _agentFileSystem;

        public BaseFileSystemValidator(IAgentFileSystem agentFileSystem)
        {
            _agentFileSystem = agentFileSystem;
        }

        /// <summary>
        /// Accepts a directory that may not exist yet, as long as a folder in its navigation chain
        /// exists and is writable.
        /// </summary>
        protected async Task RequireDirectoryOrRootAsync(string field, string dir, Dictionary<string, string> dict)
        {
            if (string.IsNullOrWhiteSpace(dir))
            {
                dict[field] = requiredFieldError;
                return;
            }

            if (!PathUtilityHelper.IsPathFullyQualified(dir))
            {
                dict[field] = folderPathMustBeNonRelative;
                return;
            }

            var folders = NixBasedPathUtil.GetNavigationChain(dir).ToArray();

            // Folders are tried in the order GetNavigationChain yields them. The first existing,
            // writable one ends the check with success. An existing folder that is not writable
            // records folderMustBeWritable, and the loop moves on.
            foreach (var folderPath in folders.Select(x => x.fullPath))
            {
                if (await _agentFileSystem.DirectoryExistsAsync(folderPath, CancellationToken.None))
                {
                    if (!await _agentFileSystem.IsDirectoryWritableAsync(folderPath, CancellationToken.None))
                    {
                        dict[field] = folderMustBeWritable;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Reached only when no folder in the chain was both existing and writable. The chain's
            // last entry is checked on its own: if missing it gives folderNotFound, and if
            // unwritable it gives folderMustBeWritable.
            var root = folders.Last().fullPath;

            if (!await _agentFileSystem.DirectoryExistsAsync(root, CancellationToken.None))
            {
                dict[field] = folderNotFound;
                return;
            }

            if (!await _agentFileSystem.IsDirectoryWritableAsync(root, CancellationToken.None))
            {
                dict[field] = folderMustBeWritable;
                return;
            }
        }

        /// <summary>
        /// Requires an existing directory. The writability check runs only when mustBeWritable is
        /// true, which is the default, and postValidation receives the directory path.
        /// </summary>
        protected async Task RequireDirectoryAsync(string field, string dir, Dictionary<string, string> dict,
            bool mustBeWritable = true, Func<string, string> postValidation = null)
        {
            if (string.IsNullOrWhiteSpace(dir))
            {
                dict[field] = requiredFieldError;
                return;
            }

            if (!PathUtilityHelper.IsPathFullyQualified(dir))
            {
                dict[field] = folderPathMustBeNonRelative;
                return;
            }

            if (!await _agentFileSystem.DirectoryExistsAsync(dir, CancellationToken.None))
            {
                dict[field] = folderNotFound;
                return;
            }

            if (mustBeWritable && !await _agentFileSystem.IsDirectoryWritableAsync(dir, CancellationToken.None))
            {
                dict[field] = folderMustBeWritable;
                return;
            }

            if (postValidation != null)
            {
                var msg = postValidation(dir);

                if (!string.IsNullOrWhiteSpace(msg))
                    dict[field] = msg;
            }
        }

        /// <summary>
        /// Requires an existing file. postValidation receives the fetched AgentFileInfoBase, so
        /// callers can check size or other details without a second lookup.
        /// </summary>
        protected async Task RequireFileAsync(string field, string value, Dictionary<string, string> dict,
            Func<AgentFileInfoBase, string> postValidation = null)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                dict[field] = requiredFieldError;
                return;
            }

            if (!PathUtilityHelper.IsPathFullyQualified(value))
            {
                dict[field] = filePathMustBeNonRelative;
                return;
            }

            var fi = await _agentFileSystem.GetFileInfoAsync(value, CancellationToken.None);

            if (!fi.Exists)
            {
                dict[field] = fileNotFound;
                return;
            }
            else if (postValidation != null)
            {
                var msg = postValidation(fi);

                if (!string.IsNullOrWhiteSpace(msg))
                    dict[field] = msg;
            }
        }
    }
}
