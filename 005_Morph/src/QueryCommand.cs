/*
 * Sends a request with no body whose URI gains one parameterName=value pair per value, e.g. name
 * id with values a and b adds two id pairs; the values are enumerated anew on each build, and the
 * command may be retried.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Morph.DataDrivers.Integrators;

/// <summary>
/// A command that adds one query parameter per value to the request URI.
/// </summary>
internal sealed class QueryCommand : IntegratorCommandObject
{
    private readonly string parameterName;
    private readonly IEnumerable<string> values;

    public QueryCommand(string parameterName, IEnumerable<string> values)
    {
        this.parameterName = parameterName;
        this.values = values;
    }

    public override bool CanRetry => true;

    public override HttpContent CreateCommandContent()
    {
        return null;
    }

    public override string OnAfterUriBuilt(string uri)
    {
        var builder = new StringBuilder(uri);
        QueryArgs.BuildQueryString(builder, this.values.Select(value => new KeyValuePair<string, string>(this.parameterName, value)));
        return builder.ToString();
    }
}
