/*
 * Builds the search lookup string stored for a user group from a list of (text, 5) entries, which
 * it passes to the base class's BuildSearchLookup together with ResultStringMaxSize. One overload
 * covers a group being created from an external identity-provider group. The other covers an
 * existing group whose notes may be replaced by updated content. Both add new notes through
 * AddContent.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System.Collections.Generic;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public class UserGroupLookupStringComposer : LookupStringComposerBase
    {
        // For now constant value, what is good and runtime resilient is
        // not yet determined.
        private const int ResultStringMaxSize = 1024;

        


        public static string BuildSearchLookup(UserGroupId userGroupId, IdPExtGroup idPExtGroup, UserGroupContent newlyCreatedUserGroupContent)
        {
            if (userGroupId == null)
            {
                throw new ArgumentNullException(nameof(userGroupId));
            }
            if (idPExtGroup == null)
            {
                throw new ArgumentNullException(nameof(idPExtGroup));
            }

            // A new group is indexed by the external group's fully qualified and display names.
            // newlyCreatedUserGroupContent is not checked here, but AddContent throws
            // ArgumentNullException when it is null.
            List<(string, int)> lookupSource = new List<(string, int)>
            {
                (idPExtGroup.FullyQualifiedName, 5),
                (idPExtGroup.DisplayName, 5)
            };
            
            AddContent(lookupSource, newlyCreatedUserGroupContent);

            return BuildSearchLookup(lookupSource, ResultStringMaxSize);
        }
        
        public static string BuildSearchLookup(UserGroupEntity userGroupEntity,
            FSharpOption<UserGroupContent> userGroupUpdatedContent)
        {
            if (userGroupEntity == null)
            {
                throw new ArgumentNullException(nameof(userGroupEntity));
            }
            UserGroupEntity user = userGroupEntity;
            
            // An existing group is indexed by its object id, principal name and display name (a new
            // one by its fully qualified and display names), so a group edited is still found by
            // its name.
            var lookupSource = new List<(string, int)>
            {
                (userGroupEntity.ExtGroupObjectId, 5),
                (userGroupEntity.ExtGroupPrincipalName.AsNullableString(), 5),
                (userGroupEntity.DisplayName, 5)
            };
            // Notes come from exactly one source: with Some content the entity's stored notes are
            // left out in favour of the new ones, otherwise the stored notes are used. Either way
            // the list ends with four entries: object id, principal name, display name, then one
            // notes value.
            if (OptionExt.IsSome(userGroupUpdatedContent))
            {
                UserGroupContent ac = userGroupUpdatedContent.Value;
                AddContent(lookupSource, ac);
            }
            else
            {
                lookupSource.AddRange(new (string, int)[]
                {
                    (user.Notes.AsNullableString(), 5)
                });
            }

            return BuildSearchLookup(lookupSource, ResultStringMaxSize);
        }

        /// <summary>
        /// Appends only the notes field of the content, and rejects null content before touching
        /// the list.
        /// </summary>
        private static void AddContent(List<(string, int)> lookupSource, UserGroupContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            lookupSource.AddRange(new (string, int)[]
            {
                (content.notes.AsNullableString(), 5)
            });
        }
    }
}
