/*
 * Checks three kinds of space requests: creating a space (name rules and uniqueness), saving
 * general settings (folders and email recipients) and saving user-access settings (password). Each
 * method keeps at most one message per field key in a local dictionary, so a later failed rule
 * overwrites an earlier message for the same field. The messages are then appended to the caller's
 * list, and the method returns true only when that whole list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.WebConsole.Validators.VLatest
{
    public class SpaceEditValidator:BaseFileSystemValidator
    {
        public SpaceEditValidator(IAgentFileSystem agentFileSystem):base(agentFileSystem)
        {
        }
        
        public bool Validate(SpaceCreateRequestDto requestDto, ISpacesManager spacesManager, List<FieldError> errors)
        {
            if (spacesManager == null)
            {
                throw new ArgumentNullException(nameof(spacesManager));
            }

            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }
            var dict = new Dictionary<string, string>();
            // A null, empty or whitespace-only name gets only the required-field error.
            if (string.IsNullOrWhiteSpace(requestDto.SpaceName))
            {
                dict["spaceName"] = requiredFieldError;
            }
            else
            {
                // Intersect yields each invalid character once, in the order of the platform's
                // invalid-character array. For example, "a/b/c" reports "/" a single time.
                var invalids = Path.GetInvalidFileNameChars();
                var errChars = string.Join(string.Empty,
                    invalids.Intersect(requestDto.SpaceName.ToCharArray()));
                if (errChars.Length > 0)
                {
                    dict["spaceName"] = "These chars are not allowed: " + string.Join(string.Empty, errChars);
                }
                // EndsWith(".") also covers "." and "..", so a name such as "data." gets the same
                // message.
                if (requestDto.SpaceName == "." || requestDto.SpaceName == ".." || requestDto.SpaceName.EndsWith("."))
                {
                    dict["spaceName"] = "Space couldn't be named '.' or '..'";
                }
                // The reserved-name check ignores surrounding spaces and case, so " List " is
                // rejected.
                if (requestDto.SpaceName.Trim().ToLower() == "list")
                {
                    dict["spaceName"] = "A reserved name. It can't be used.";
                }
                // The length check runs last, so its message wins. A 60-character name that also
                // holds invalid characters reports only the length limit.
                if (requestDto.SpaceName.Length > 50)
                {
                    dict["spaceName"] = "The space name should be at most 50 characters.";
                }
            }

            // The existing-space lookup runs only for names that passed every local rule.
            if (!dict.ContainsKey("spaceName"))
            {
                var existed = spacesManager.GetSpace(requestDto.SpaceName);
                if (existed != null)
                {
                    dict["spaceName"] = "A space with this name already exists.";
                }
            }

            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Editing)));
            return !errors.Any();
        }

        public async Task<bool> ValidateAsync(SpaceSaveGeneralRequestDto requestDto, ISpacesManager spacesManager, List<FieldError> errors)
        {
            if (spacesManager == null)
            {
                throw new ArgumentNullException(nameof(spacesManager));
            }

            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }
            
            var dict = new Dictionary<string, string>();

            #region Paths

            await RequireDirectoryAsync(
                "publicFolder"
                , requestDto.PublicFolder
                , dict);
            
            await RequireDirectoryOrRootAsync(
                "uploadsFolder"
                , requestDto.UploadsFolder
                , dict);
            
            #endregion

            #region EmailRecipients

            // A null or empty recipient array skips every email check. For null, the lifted
            // comparison is false.
            if (requestDto.EmailRecipients?.Length > 0)
            {
                // The rules run in order: blanks, then count, then length, then format. Only the
                // first failing rule is reported.
                if (requestDto.EmailRecipients.Any(string.IsNullOrWhiteSpace))
                {
                    dict["emailRecipients"] = "One of the values is an empty string.";
                }
                else if (requestDto.EmailRecipients?.Length > 10)
                {
                    dict["emailRecipients"] = "Maximum 10 email addresses allowed.";
                }
                else if (requestDto.EmailRecipients.Any(x=>x.Length>100))
                {
                    dict["emailRecipients"] = "Maximum 100 characters per email.";
                }
                else
                {
                    // Each address is checked after trimming, but the message quotes it untrimmed.
                    // When several addresses fail, the last one's message remains because they
                    // share one key.
                    var emailInator = new System.ComponentModel.DataAnnotations.EmailAddressAttribute();
                    foreach (var item in requestDto.EmailRecipients)
                    {
                        if (!emailInator.IsValid(item.Trim()))
                        {
                            dict["emailRecipients"] = "Can't recognize '"+item+"' as email address.";
                        }
                    }
                }
            }
            #endregion

            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Editing)));
            return !errors.Any();
            
        }

        public bool Validate(SpaceSaveUserAccessConfigRequestDto request, IServerSpace serverSpace, List<FieldError> errors)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }
            
            var dict = new Dictionary<string, string>();

            // The password rules apply only when password-protected access is being enabled.
            if (request.AllowPwdProtectedAccess)
            {
                // A password is required only when the space has no password authentication yet.
                // When one exists, a blank password in the request is accepted.
                var current = serverSpace.SpaceAccessConfig.GetInAnyState<PwdProtectedAuthentication>();
                if (current.IsNone() && string.IsNullOrWhiteSpace(request.PwdProtectedPassword))
                {
                    RequireField(nameof(request.PwdProtectedPassword), request.PwdProtectedPassword, dict);
                }

                // A supplied password must be exactly 64 lowercase hexadecimal characters, so
                // uppercase hex letters or any other length fail.
                if (!string.IsNullOrEmpty(request.PwdProtectedPassword))
                {
                    ValidateFieldRegEx(nameof(request.PwdProtectedPassword), 
                        request.PwdProtectedPassword, 
                        dict, 
                        new Regex("^[a-f0-9]{64}$"),
                        null);
                }
            }

            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Editing)));
            return !errors.Any();
        }
    }
}
