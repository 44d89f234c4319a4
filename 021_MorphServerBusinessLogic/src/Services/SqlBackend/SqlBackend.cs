/*
 * Runs raw SQL against the server's own configuration and identity databases and supplies helpers
 * for building that SQL. NativeSqlExecutor opens a connection, starts a transaction, lets the
 * caller's getQuery callback both set the command text and add parameters to the command, and then
 * maps each reader row through the mapper callback. RawSqlBuilder is a base for query builders.
 * Its helpers append LIKE filters, parameters, ordering and collation fragments to a StringBuilder
 * and register matching parameters on the same IDbCommand. The resulting text is what getQuery
 * returns.
 */
using Morph.CSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services.SqlBackend;

public static class NativeSqlExecutor
{
    /// <summary>
    /// Executes the specified query on the given db context
    /// while preparing an enumerable that goes through the resulting records
    /// </summary>
#pragma warning disable CA1031
#pragma warning disable ERP022
    public static IEnumerable<TNativeRepresentation> ExecuteEnumerable<TNativeRepresentation>(
        IConfigurationsDbContext dbContext,
        Func<IDbCommand, string?> getQuery,
        Func<IDataReader, TNativeRepresentation> mapper)
    {
        using var connection = dbContext.CreateConnection();
        connection.Open(); 
        
        try
        {
            using var txn = connection.BeginTransaction();
            using var command = connection.CreateCommand();
            
            // getQuery receives the command first so it can attach its parameters before the text
            // is set.
            command.CommandText = getQuery(command);
            using var reader = command.ExecuteReader();
            while(reader.Read())
            {

                var configurationObject = mapper(reader);
                yield return configurationObject;
            }
            
            // Reached only after every row has been read.
            txn.Commit();
        }
        finally
        {
            connection.Close();
        }
    }

    
    /// <summary>
    /// Maps at most paging.Take rows. Any further rows are still read but not mapped, and their
    /// presence sets the returned flag. For example, with Take = 10 and 12 matching rows, the
    /// result holds 10 items and the flag is true. The whole read happens under the context's read
    /// lock.
    /// </summary>
    public static OrderedSkipTakeResult<TNativeRepresentation> ExecutePaged<TNativeRepresentation, TOrderByField>(IIdentityManagementDbContext dbContext,
        OrderedSkipTakePaging<TOrderByField> paging,
        Func<IDbCommand, string?> getQuery,
        Func<IDataReader, TNativeRepresentation> mapper,
        CancellationToken cancellationToken)
    {
        if(dbContext is null)
            throw new ArgumentNullException(nameof(dbContext));
        if(paging is null)
            throw new ArgumentNullException(nameof(paging));
        if(getQuery is null)
            throw new ArgumentNullException(nameof(getQuery));
        if(mapper is null)
            throw new ArgumentNullException(nameof(mapper));

        var take = paging.Take;
        // The lock is released in the outer finally, after the connection has been closed.
        dbContext.EnterReadLock();
        try
        {
            using var connection = dbContext.CreateConnection();
            connection.Open();

            try
            {
                using var txn = connection.BeginTransaction();
                using var command = connection.CreateCommand();

                command.CommandText = getQuery(command);
                using var reader = command.ExecuteReader();

                var resultCounter = 0;
                var resultElements = new List<TNativeRepresentation>();
                bool haveSkippedWhatCanBeSkipped = false;
                while(reader.Read())
                {
                    // Checked once per row, so cancellation can interrupt a long scan between
                    // rows.
                    cancellationToken.ThrowIfCancellationRequested();

                    resultCounter++;

                    // The counter is incremented before this check, so with Take = 0 every row is
                    // skipped and the flag becomes true if any row exists.
                    if(resultCounter > take)
                    {
                        haveSkippedWhatCanBeSkipped = true;
                        continue;
                    }

                    var result = mapper(reader);
                    resultElements.Add(result);
                }

                txn.Commit();
                return new OrderedSkipTakeResult<TNativeRepresentation>(resultElements, haveSkippedWhatCanBeSkipped);
            }
            finally
            {
                connection.Close();
            }
        }
        finally
        {
            dbContext.ExitReadLock();
        }
    }

#pragma warning restore ERP022
#pragma warning restore CA1031
}
public abstract class RawSqlBuilder
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1034:Nested types should not be visible")]
    public enum LikeConditionRule
    {
        And, Or
    }
    protected string BuildLikeConditionOnMultipleTerms(IDbCommand dbCommand,
        string lookupFieldName,
        string[] searchTerms,
        ref int paramNo,
        LikeConditionRule likeConditionRule)
    {
        var stringBuilder = new StringBuilder();
        if(searchTerms.Length == 0)
            return string.Empty;

        int i = 0;
        stringBuilder.Append("(");
        foreach(var searchTerm in searchTerms)
        {
            // ':' is doubled first so the escape markers added for '%' and '_' are not themselves
            // doubled. For example, "5%:_" becomes "5:%:::_".
            var v = searchTerm.Replace(":", "::")
                .Replace("%", ":%")
                .Replace("_", ":_");
            var paramName = $"@param{paramNo}";
            if(i > 0)
            {
                switch(likeConditionRule)
                {
                    case LikeConditionRule.And:
                        stringBuilder.Append(" AND ");
                        break;
                    case LikeConditionRule.Or:
                        stringBuilder.Append(" OR ");
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            stringBuilder.Append("(");
            stringBuilder.Append(lookupFieldName);
            // A space is inserted before LIKE, so lookupFieldName may be a plain column name.
            stringBuilder.Append(" LIKE ");
            stringBuilder.Append(paramName);
            stringBuilder.Append(" ESCAPE ':' ");
            stringBuilder.Append(")");

            var dbParameter = dbCommand.CreateParameter();
            dbParameter.ParameterName = paramName;
            // The surrounding '%' wildcards make each term a substring match.
            dbParameter.Value = "%" + v + "%";
            dbCommand.Parameters.Add(dbParameter);
            paramNo++;
            i++;
        }
        stringBuilder.Append(")");

        stringBuilder.AppendLine();

        return stringBuilder.ToString();
    }
    /// <summary>
    /// Appends str followed by a space and registers paramName with paramValue. The parameter name
    /// itself is not appended, so str is what places it in the SQL.
    /// </summary>
    protected void AppendWithParameter(StringBuilder sb,
        IDbCommand dbCommand,
        string str,
        string paramName,
        object paramValue)
    {
        sb.Append(str);
        sb.Append(" ");
        var dbParam = dbCommand.CreateParameter();
        dbParam.ParameterName = paramName;
        dbParam.Value = paramValue;
        dbCommand.Parameters.Add(dbParam);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected static void NullsLast(StringBuilder sb)
        => sb.Append(" NULLS LAST ");
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected static void ThenBy(StringBuilder sb, string fieldName)
    {
        sb.Append(", ");
        sb.Append(fieldName);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected static void AddDirection<T>(StringBuilder sb, OrderedSkipTakePaging<T> paging)
    {
        // Ascending order appends nothing and relies on the SQL default.
        if(paging.SortOrder == SortOrder.Descending)
            sb.Append(" DESC ");
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    protected static void CollateNoCase(StringBuilder sb)
    {
        sb.Append(" COLLATE NOCASE ");
    }
}
