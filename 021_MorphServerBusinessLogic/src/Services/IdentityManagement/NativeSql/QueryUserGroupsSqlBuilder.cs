/*
 * Builds the SQL text for a paged, searchable list of user groups from main.UserGroups and maps
 * result rows back into entities. The query is assembled in a fixed order (SELECT, an optional
 * WHERE over the search lookup column, ORDER BY, then LIMIT and OFFSET), with parameter values
 * added to the caller's command. GetNativeEntity reads the columns back by position, in the same
 * order as the SELECT list.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.SqlBackend;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Microsoft.FSharp.Core;
using System.Data;
using System.Linq;
using System.Text;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.NativeSql
{
    public class QueryUserGroupsSqlBuilder : RawSqlBuilder
    {
        #region Queries


        /// <summary>
        /// GetNativeEntity reads these by ordinal, from UserGroupId at 0 to DocumentRev at 15; any
        /// change to this list must be matched there.
        /// </summary>
        private string s1 = @"SELECT 
[item].[UserGroupId],
[item].[DisplayName],
[item].[NameNormalized],
[item].[IdpId],
[item].[ExtGroupObjectId],
[item].[ExtGroupPrincipalName],
[item].[State],
[item].[Notes],
[item].[RowVersion],
[item].[LastUpdated],
[item].[CreatedOn],
[item].[LinkedByUserId],
[item].[LinkedByUserName],
[item].[Signature], 
[item].[SearchLookup],
[item].[DocumentRev]
FROM main.UserGroups as [item] ";
        /// <summary>
        /// Only ExtGroupPrincipalName, Notes, LinkedByUserId and LinkedByUserName are treated as
        /// NULL-able; LastUpdated and CreatedOn are Unix millisecond values turned into DateTime,
        /// and every other column is read without a NULL check.
        /// </summary>
        public UserGroupEntityNativeRepresentation GetNativeEntity(IDataReader dataReader)
        {
            // Turns a NULL column into None and any other value into Some of its string.
            FSharpOption<string> NullableString(int idx)
            {
                if (dataReader.IsDBNull(idx))
                {
                    return FSharpOption<string>.None;
                }

                return FSharpOption<string>.Some(dataReader.GetString(idx));
            }

            return new UserGroupEntityNativeRepresentation(
                userGroupId: dataReader.GetString(0),
                displayName: dataReader.GetString(1),
                nameNormalized: dataReader.GetString(2),
                idpId: dataReader.GetString(3),
                extGroupObjectId: dataReader.GetString(4),
                extGroupPrincipalName: NullableString(5),
                state: dataReader.GetString(6),
                notes: NullableString(7),
                rowVersion: dataReader.GetString(8),
                lastUpdated: DateTimeUtil.FromUnixTimestampMilliseconds(dataReader.GetInt64(9)),
                createdOn: DateTimeUtil.FromUnixTimestampMilliseconds(dataReader.GetInt64(10)),
                linkedByUserId: NullableString(11),
                linkedByUserName: NullableString(12),
                signature: dataReader.GetString(13),
                searchLookup: dataReader.GetString(14),
                documentRev: dataReader.GetString(15)
                );
        }


        /// <summary>
        /// Returns the SQL text and registers its parameter values on dbCommand, so both must be
        /// used together. With an empty term array no WHERE clause is written; a null array fails
        /// when Length is read.
        /// </summary>
        public string BuildUserGroupsQuery(
            IDbCommand dbCommand,
            string[] stemmedSearchTerms,
            OrderedSkipTakePaging<UserGroupsDashboardOrderBy> paging)
        {
            // Records whether WHERE has been written, so the first condition gets WHERE and each
            // later one gets AND.
            bool whereKeywordAppend = false;

            var sb = new System.Text.StringBuilder(s1);

            void AppendAndCondition(string condition)
            {
                if (!whereKeywordAppend)
                {
                    sb.AppendLine();
                    sb.Append("WHERE ");
                    whereKeywordAppend = true;
                }
                else
                {
                    sb.Append(" AND ");
                }
                sb.AppendLine(condition);
            }

            // Search parameter numbering starts at 1 and is passed by ref so the helper can
            // advance it.
            int sqlParamCounter = 1;

            // 1. The WHERE clause     
            if (stemmedSearchTerms.Length > 0)
            {
                // Under the And rule each term must appear in SearchLookup, so more terms mean
                // fewer matches.
                AppendAndCondition(BuildLikeConditionOnMultipleTerms(
                    dbCommand,
                    lookupFieldName: "[item].[SearchLookup]",
                    searchTerms: stemmedSearchTerms,
                    paramNo: ref sqlParamCounter,
                    LikeConditionRule.And));

            }

            // 3. Sort by
            AddOrderBy(sb, dbCommand, paging);

            // One row beyond the page size is requested; for example Take 10 yields LIMIT 11.
            AppendWithParameter(sb, dbCommand, "LIMIT @limit", paramName: "@limit", paging.Take + 1);
            // With Skip 30 and Take 10, rows 31 to 41 come back.
            AppendWithParameter(sb, dbCommand, "OFFSET @offset", paramName: "@offset", paging.Skip);

            return sb.ToString();
        }

        /// <summary>
        /// Each named sort field ends with UserGroupId ascending as a tie-breaker, so equal keys
        /// keep a fixed order between pages.
        /// </summary>
        private void AddOrderBy(StringBuilder sb, IDbCommand dbCommand, OrderedSkipTakePaging<UserGroupsDashboardOrderBy> paging)
        {
            sb.Append("ORDER BY ");
            switch (paging.OrderByField)
            {
                case UserGroupsDashboardOrderBy.GroupName:
                    sb.Append("[item].[DisplayName]");
                    CollateNoCase(sb);
                    AddDirection(sb, paging);
                    ThenBy(sb, "[item].[UserGroupId] ASC");
                    break;

                // Notes compares case-insensitively, and NullsLast is written after the direction
                // and before the tie-breaker.
                case UserGroupsDashboardOrderBy.Notes:
                    sb.Append("[item].[Notes]");
                    CollateNoCase(sb);
                    AddDirection(sb, paging);
                    NullsLast(sb);
                    ThenBy(sb, "[item].[UserGroupId] ASC");
                    break;

                // Status sorts on the State column with no collation, then NullsLast after the
                // direction, as for Notes.
                case UserGroupsDashboardOrderBy.Status:
                    sb.Append("[item].[State]");
                    AddDirection(sb, paging);
                    NullsLast(sb);
                    ThenBy(sb, "[item].[UserGroupId] ASC");
                    break;

                // The UserGroupId case and any unlisted value sort by id alone, ascending, with no
                // direction applied.
                case UserGroupsDashboardOrderBy.UserGroupId:
                default:
                    sb.Append("[item].[UserGroupId]");
                    break;
            }

            // Ends the ORDER BY line so the LIMIT text appended next begins on a new line.
            sb.AppendLine();
        }
        

        #endregion
    }
}
