using System;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Json.JsonPath;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

/// <summary>
/// Extracts JSON paths from a column of a dataset.
/// </summary>
internal static class JsonPathExtractor
{
    /// <summary>
    /// Extracts JsonPaths from a specified column of a dataset.
    /// </summary>
    /// <param name="ds">dataset</param>
    /// <param name="columnName">Columns to extract JSON paths from.</param>
    /// <param name="cancellationOption">Tells this method when to cancel its operation</param>
    /// <returns>JsonPathInfo[]</returns>
    public static JsonPathInfo[] GetJsonPaths(Dataset ds, string columnName, CancellationToken cancellationOption)
    {
        return GetJsonPaths(ds, columnName, ViewOptions.Default, cancellationOption);
    }

    /// <summary>
    /// Extracts JsonPaths from a specified column of a dataset.
    /// </summary>
    /// <param name="ds">dataset</param>
    /// <param name="columnName">Columns to extract JSON paths from.</param>
    /// <param name="options">JSON creation options</param>
    /// <param name="cancellationOption">Tells this method when to cancel its operation</param>
    /// <returns>JsonPathInfo[]</returns>
    public static JsonPathInfo[] GetJsonPaths(Dataset ds, string columnName, ViewOptions options, CancellationToken cancellationOption)
    {
        if (ds == null)
        {
            throw new ArgumentNullException("ds");
        }

        StringUtil.EnsureNonEmptyStringArgument(columnName, "columnName");

        Field column = ds.GetField(columnName);
        if (ds.Length == 0)
        {
            return new JsonPathInfo[0];
        }

        if (column[0] is Cell.Text ct)
        {
            return JsonTokenPathExtractor.ExtractPaths(ct.Item, options, cancellationOption);
        }

        throw new Exception("Invalid JSON in column " + ContractsUtil.ColumnName(columnName) + StringResolver.Lookup(-1523435266));
    }

    /// <summary>
    /// Extracts JsonPaths from a specified column of a dataset, starting at the given JSON input.
    /// </summary>
    /// <param name="ds">dataset</param>
    /// <param name="columnName">Name of the column with JSON to extract</param>
    /// <param name="jsonInput">Paths provided by user</param>
    /// <param name="cancellationOption">Tells this method when to cancel its operation</param>
    /// <returns>JsonPathInfo[]</returns>
    public static JsonPathInfo[] GetJsonPathsFromRoot(Dataset ds, string columnName, string jsonInput, CancellationToken cancellationOption)
    {
        if (ds == null)
        {
            throw new ArgumentNullException("ds");
        }

        StringUtil.EnsureNonEmptyStringArgument(columnName, "columnName");
        if (jsonInput == null)
        {
            throw new ArgumentNullException("pathInfo");
        }

        Field column = ds.GetField(columnName);
        if (ds.Length == 0)
        {
            return new JsonPathInfo[0];
        }

        if (column[0] is Cell.Text ct)
        {
            var jsonPathOptions = new ViewOptions(true, false, true);
            return JsonTokenPathExtractor.ExtractPaths(ct.Item, jsonInput, jsonPathOptions, cancellationOption);
        }

        throw new Exception("Invalid JSON in column " + ContractsUtil.ColumnName(columnName) + StringResolver.Lookup(-1523435266));
    }
}

/// <summary>
/// Maps JSON tokens to rows.
/// </summary>
internal sealed class JsonTokenSource : RowObjectMapper<JToken, JToken>
{
    protected JsonTokenSource(RowObjectMapper<JToken, JToken>.CellMapDelegate mapper) : base(mapper)
    {
    }
}

/// <summary>
/// Creates integrator requests for JSON tokens.
/// </summary>
internal sealed class IntegratorRequestBuilder : RequestCommand<JToken, JToken>
{
    protected IntegratorRequestBuilder(IntegratorRequestService service) : base(service)
    {
    }

    public static IIntegratorRequest<JToken, JToken> Create(IntegratorRequestService service)
    {
        return new RequestCommand<JToken, JToken>(service);
    }
}
