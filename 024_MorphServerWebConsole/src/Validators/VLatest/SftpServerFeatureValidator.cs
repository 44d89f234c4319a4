/*
 * Checks the SFTP server feature configuration, requiring its root folder to be an existing
 * directory only when the feature is enabled. Errors go through a local dictionary into the
 * caller's list. It returns true only if the whole list is empty, so errors added earlier by the
 * caller also make it false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.WebConsole.Validators.VLatest
{
    public class SftpServerFeatureValidator:BaseFileSystemValidator
    {
        public SftpServerFeatureValidator(IAgentFileSystem agentFileSystem) : base(agentFileSystem)
        {
        }

        public async Task<bool> ValidateAsync(SftpServerFeatureConfigurationDto requestDto
            , ISpacesManager spacesManager
            , List<FieldError> errors)
        {
            var dict = new Dictionary<string, string>();
            // When the feature is disabled, the root folder is not checked at all and may be
            // blank.
            if (requestDto.Enabled)
            {
                await RequireDirectoryAsync(
                    "featuresConfiguration.sftpServer.rootFolder"
                    , requestDto.RootFolder
                    , dict);
            }
            
            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Editing)));
            return !errors.Any();
        }
        
    }
}
