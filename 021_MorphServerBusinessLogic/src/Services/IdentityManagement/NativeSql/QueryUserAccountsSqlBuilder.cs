/*
 * Builds the SQL text for a paged, searchable list of user accounts and maps each result row back
 * into an entity. BuildUsersAccountsQuery starts from the fixed SELECT over main.UserAccounts,
 * adds a WHERE condition only when search terms are given, then ORDER BY, LIMIT and OFFSET,
 * registering parameter values on the supplied command through RawSqlBuilder helpers as it goes.
 * GetNativeEntity reads rows of that query by column position, so the SELECT column order and the
 * reader indexes must change together.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.SqlBackend;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Microsoft.FSharp.Core;
using System;
using System.Data;
using System.Linq;
using System.Text;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.NativeSql
{
    public class QueryUserAccountsSqlBuilder : RawSqlBuilder
    {
        #region Queries


        /// <summary>
        /// Column order here is the contract with GetNativeEntity, which reads by ordinal 0 to 15;
        /// inserting or reordering a column shifts every index after it.
        /// </summary>
        private string s1 = @"SELECT  
     [item].[Id],        
     [item].[FullName],
     [item].[UserName],
     [item].[Email],
     [item].[EmailNormalized],
     [item].[State],
     [item].[LastSignin],        
     [item].[UserNameNormalized],
     [item].[Notes],
     [item].[RowVersion],
     [item].[DocumentRev],    
     [item].[LastUpdated],    
     [item].[SearchLookup],
     [item].[Signature],
     [item].[IdentityProviders], 
     [item].[PermissionsXml]
        FROM main.UserAccounts as [item]";

        /// <summary>
        /// Reads the current row of a reader over the query built below. FullName, Email,
        /// EmailNormalized, Notes and IdentityProviders become FSharpOption None when NULL;
        /// LastSignin and LastUpdated hold Unix milliseconds turned into DateTime, with LastSignin
        /// also allowing NULL. All other columns are read without a NULL check, so they are
        /// expected to be filled.
        /// </summary>
        public UserAccountEntityNativeRepresentation GetNativeEntity(IDataReader dataReader)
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
            
            return new UserAccountEntityNativeRepresentation(
                id: dataReader.GetString(0),
                fullName: NullableString(1),
                userName: dataReader.GetString(2),
                email: NullableString(3),
                emailNormalized: NullableString(4),
                state: dataReader.GetString(5),
                lastSignin: dataReader.IsDBNull(6) ? FSharpOption<DateTime>.None : FSharpOption<DateTime>.Some(DateTimeUtil.FromUnixTimestampMilliseconds(dataReader.GetInt64(6))),
                userNameNormalized: dataReader.GetString(7),
                notes: NullableString(8),
                rowVersion: dataReader.GetString(9),
                documentRev: dataReader.GetString(10),
                lastUpdated: DateTimeUtil.FromUnixTimestampMilliseconds(dataReader.GetInt64(11)),
                searchLookup: dataReader.GetString(12),
                signature: dataReader.GetString(13),
                identityProviders: NullableString(14),
                permissionsXml: dataReader.GetString(15)
                );
        }


        /// <summary>
        /// Returns the SQL text while adding parameter values to dbCommand, so the text must be run
        /// on that same command. An empty stemmedSearchTerms array writes no WHERE clause, leaving
        /// every row eligible; the array itself must not be null because its Length is read.
        /// </summary>
        public string BuildUsersAccountsQuery(
            IDbCommand dbCommand,
            string[] stemmedSearchTerms,
            OrderedSkipTakePaging<UsersDashboardListOrderBy> paging)
        {
            // Records whether WHERE has been written, so the first condition gets WHERE and each
            // later one gets AND.
            bool whereKeywordAppend = false;

            var sb = new System.Text.StringBuilder(s1);

            // This method adds at most one condition, but the helper still places WHERE and AND
            // correctly for more; each condition ends with a newline so ORDER BY starts on its own
            // line.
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
            
            // Numbering for generated search parameters starts at 1 and is passed by ref, letting
            // the helper advance it past the names it uses.
            int sqlParamCounter = 1;

            // 1. The WHERE clause     
            if (stemmedSearchTerms.Length > 0)
            {
                // With LikeConditionRule.And every term must match SearchLookup, so each added
                // term narrows the result.
                AppendAndCondition(BuildLikeConditionOnMultipleTerms(
                    dbCommand, 
                    lookupFieldName: "[item].[SearchLookup]", 
                    searchTerms: stemmedSearchTerms, 
                    paramNo: ref sqlParamCounter, 
                    LikeConditionRule.And));
            }

            // 3. Sort by
            AddOrderBy(sb, dbCommand, paging);

            // Requests one row beyond the page size; for example Take 20 gives LIMIT 21.
            AppendWithParameter(sb, dbCommand, "LIMIT @limit", paramName: "@limit", paging.Take + 1);
            // LIMIT is written before OFFSET, as the LIMIT ... OFFSET form requires. With Skip 40
            // and Take 20, rows 41 to 61 come back.
            AppendWithParameter(sb, dbCommand, "OFFSET @offset", paramName: "@offset", paging.Skip);

            return sb.ToString();
        }

        /// <summary>
        /// Writes ORDER BY for the chosen field. Each named field is followed by Id ascending as a
        /// tie-breaker, so rows with equal sort keys keep a fixed order across pages; the default
        /// case sorts by Id alone and ignores the requested direction.
        /// </summary>
        private void AddOrderBy(StringBuilder sb, IDbCommand dbCommand, OrderedSkipTakePaging<UsersDashboardListOrderBy> paging)
        {
            sb.Append("ORDER BY ");
            switch (paging.OrderByField)
            {
                // UserName and FullName compare case-insensitively; the collation is written
                // before the direction keyword, which is where SQL expects it.
                case UsersDashboardListOrderBy.UserName:
                    sb.Append("[item].[UserName]");
                    CollateNoCase(sb);
                    AddDirection(sb, paging);
                    ThenBy(sb, "[item].[Id] ASC");
                    break;

                case UsersDashboardListOrderBy.FullName:
                    sb.Append("[item].[FullName]");
                    CollateNoCase(sb);
                    AddDirection(sb, paging);
                    ThenBy(sb, "[item].[Id] ASC");
                    break;

                // Email sorts on EmailNormalized rather than Email, with no collation added.
                case UsersDashboardListOrderBy.Email:
                    sb.Append("[item].[EmailNormalized]");
                    AddDirection(sb, paging);
                    ThenBy(sb, "[item].[Id] ASC");
                    break;
                
                // LastSignin holds Unix milliseconds (see GetNativeEntity), so numeric order here
                // is chronological order.
                case UsersDashboardListOrderBy.LastLogin:
                    sb.Append("[item].[LastSignin]");
                    AddDirection(sb, paging);
                    ThenBy(sb, "[item].[Id] ASC");
                    break;

                case UsersDashboardListOrderBy.State:
                    sb.Append("[item].[State]");
                    AddDirection(sb, paging);
                    ThenBy(sb, "[item].[Id] ASC");
                    break;

                // IfNoneProvided and any unlisted value fall back to Id in ascending order, with
                // no direction or tie-breaker written.
                case UsersDashboardListOrderBy.IfNoneProvided:
                default:
                    sb.Append("[item].[Id]");
                    break;
            }

            // Ends the ORDER BY line so the LIMIT text appended next begins on a new line.
            sb.AppendLine();
        }

        /// <summary>
        /// Writes DESC only for descending; ascending is SQL's default, so nothing is added. The
        /// surrounding spaces separate it from the column or collation before it and the clause
        /// after it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void AddDirection(StringBuilder sb, OrderedSkipTakePaging<UsersDashboardListOrderBy> paging)
        {
            if (paging.SortOrder == SortOrder.Descending)
            {
                sb.Append(" DESC ");
            }
        }

        #endregion
    }
}
