/*
 * Checks a server settings update request and appends field errors to the caller's list. It
 * returns true only when that list ends up empty. The logs folder goes through the base directory
 * check into a local dictionary, the port and host are checked straight into the list, and
 * dictionary entries are appended last. Because the result looks at the whole list, errors already
 * in it before the call make this return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Settings;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.WebConsole.Validators.VLatest
{
    public class SettingsValidator:BaseFileSystemValidator
    {
        public SettingsValidator(IAgentFileSystem agentFileSystem) : base(agentFileSystem)
        {
        }

        public async Task<bool> ValidateAsync(ServerSettingsUpdateRequestDto request, List<FieldError> errors)
        {
            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            var dict = new Dictionary<string, string>();
            await RequireDirectoryAsync("logsFolder", request.LogsFolder, dict);
            
            if (request.ServerPort.HasValue)
            {
                // Accepted ports are 1 to 65535 inclusive. A missing port skips the check, while 0
                // is rejected.
                if (request.ServerPort.Value < 1 || request.ServerPort.Value > 65535)
                {
                    errors.Add(new FieldError("serverPort", "Wrong value", FieldErrorType.Editing));    
                }
            }
            
            if (!string.IsNullOrEmpty(request.ServerHost))
            {
                if (request.ServerHost.Length > 255)
                {
                    errors.Add(new FieldError("serverHost", "Too long", FieldErrorType.Editing));    
                }
            }
            
            // The same host can get both a "Too long" error and a parse error under the same field
            // key.
            if (!string.IsNullOrEmpty(request.ServerHost))
            {
                try
                {
                    // The host is tried as the host part of an https URI. The thrown message is
                    // shown to the user in the error text.
                    var builder = new UriBuilder(Uri.UriSchemeHttps, request.ServerHost);
                    var testHost = builder.Uri.ToString();
                }
                catch (Exception ex)
                {
                    errors.Add(new FieldError("serverHost", "Wrong host name ("+ex.Message+")", FieldErrorType.Editing));    
                }
            }

            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Editing)));
            return !errors.Any();
        }
        
    }
}
