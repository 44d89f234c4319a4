using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    /// <summary>
    /// There are two flows using this. The first one the user account is being updated. In the second one new user account
    /// is being created. 
    /// For both flows we have to capture all user account and user login NON HASHED fields and take the number of  needed characters.
    /// If the flows update multiple entities, then it may be helpful to use precomputed lookup strings. For example if there is 
    /// global user account update and a global user login update. 
    /// </summary>
    public class UserAccountLookupStringComposer : LookupStringComposerBase
    {
        // For now constant value, what is good and runtime resilient is
        // not yet determined.
        private const int ResultStringMaxSize = 1024;

        /// <summary>
        /// The user id is not used in the lookup; only the new account content feeds it.
        /// </summary>
        public static string BuildSearchLookup(UserId userId, UserAccountContent newlyCreatedUserAccountContent)
        {
            List<(string,int)> lookupSource = new List<(string, int)>();
            AddAccountContent(lookupSource, newlyCreatedUserAccountContent);
            return BuildSearchLookup(lookupSource, ResultStringMaxSize);
        }

        /// <summary>The lookup text of a user whose account and logins are unchanged.</summary>
        public static string BuildSearchLookup(UserAggregatedRoot aggregatedUser) =>
            BuildSearchLookup(aggregatedUser, FSharpOption<UserAccountContent>.None, FSharpOption<UserLoginEntity>.None, FSharpOption<UserLoginId>.None);

        /// <summary>
        /// Builds the search lookup string of an existing user account.
        /// </summary>
        /// <param name="aggregatedUser">The existing user account.</param>
        /// <param name="userAccountUpdateContent">The updated account content; when absent the current account fields are used.</param>
        /// <param name="createdOrUpdatedUserLogin">The user login that is created or updated.</param>
        /// <param name="excludedUserLogin">The user login that must be excluded (because it is about to be deleted).</param>
        /// <returns></returns>
        public static string BuildSearchLookup(UserAggregatedRoot aggregatedUser,
            FSharpOption<UserAccountContent> userAccountUpdateContent,
            FSharpOption<UserLoginEntity> createdOrUpdatedUserLogin,
            FSharpOption<UserLoginId> excludedUserLogin)
        {
            if (aggregatedUser == null)
            {
                throw new ArgumentNullException(nameof(aggregatedUser));
            }

            UserAggregatedRoot user = aggregatedUser;
            
            // Account source
            List<(string,int)> lookupSource = new List<(string, int)>();
            if (OptionExt.IsSome(userAccountUpdateContent))
            {
                UserAccountContent ac = userAccountUpdateContent.Value;
                AddAccountContent(lookupSource, ac);
            }
            else
            {
                // These four account fields with the same weights as AddAccountContent, so an
                // update without new content yields the same lookup as one built from the current
                // values.
                lookupSource.AddRange(new []
                {
                    (user.User.FullName.AsNullableString(), 5),
                    (user.User.Notes.AsNullableString(), 5),
                    (user.User.Email.AsNullableString(), 5),
                    (user.User.UserName.AsString(), 5)
                });
            }

            // Existing logins are added after the account fields; order matters because the result
            // is cut to ResultStringMaxSize.
            foreach (var ul in user.AllUserLogins)
            { 
                // Exclude the user login that is about to be updated
                if (OptionExt.IsSome(createdOrUpdatedUserLogin) && ul.UserLoginId.Equals(createdOrUpdatedUserLogin.Value.UserLoginId))
                {
                    continue;
                }
                // Exclude user login that is about to be deleted
                if (OptionExt.IsSome(excludedUserLogin) && excludedUserLogin.Value.Equals(ul.UserLoginId))
                {
                    continue;
                }
                AddUserLogin(lookupSource, ul);
            }
            
            // The user login is not part of the current entity model, so add it.
            OptionExt.MatchSome(
                createdOrUpdatedUserLogin, 
                x => AddUserLogin(lookupSource, x));

            // Every source entry asks for 5 characters, so with 4 account fields and 2 entries per
            // login, 3 logins give 10 entries, up to 50 characters before the 1024 limit.
            return BuildSearchLookup(lookupSource, ResultStringMaxSize);
        }

        private static void AddAccountContent(List<(string,int)> lookupSource, UserAccountContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            lookupSource.AddRange(new []
            {
                (content.fullName.AsNullableString(), 5),
                (content.notes.AsNullableString(), 5),
                (content.email.AsNullableString(), 5),
                (content.userName.AsString(), 5)
            });
        }
        
        /// <summary>
        /// Each login contributes its principal name and notes.
        /// </summary>
        private static void AddUserLogin(List<(string,int)> lookupSource, UserLoginEntity userLogin)
        {
            if (userLogin == null)
            {
                throw new ArgumentNullException(nameof(userLogin));
            }
            lookupSource.Add((userLogin.UserPrincipalName, 5));
            lookupSource.Add((userLogin.Notes.AsNullableString(), 5));
        }
    }
}
