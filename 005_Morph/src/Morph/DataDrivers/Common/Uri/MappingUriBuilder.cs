using Morph.DataDrivers.Integrators;
using System;
using System.Linq;
using System.Text;

namespace Morph.DataDrivers.Common.Uri;

/// <summary>
/// A simple tool to build the URI for a query for a RequestRowSet.
/// </summary>
public class MappingUriBuilder
{
    /// <summary>
    /// These are the default arguments. MaterializeUri copies them, so calls never change one
    /// another.
    /// </summary>
    private readonly QueryArgs queryArgs;
    private readonly Func<QueryArgs, string> uriTempalteBuilder;

    /// <summary>
    /// Constructs the builder for the URI template.
    /// </summary>
    /// <param name="uriTempalteBuilder">The function that would build the URI string from the args. Should NOT be null.</param>
    /// <param name="args">Default args.</param>
    public MappingUriBuilder(Func<QueryArgs, string> uriTempalteBuilder, QueryArgs? args = null)
    {
        // The delegate is checked here so a missing one fails when the builder is made rather than
        // on first use.
        this.uriTempalteBuilder = uriTempalteBuilder ?? throw new ArgumentNullException("uriTempalteBuilder");
        this.queryArgs = args ?? new();
    }

    /// <summary>
    /// Constructs the builder for the standard URI building followed by by QueryArgs.
    /// </summary>
    /// <param name="baseUri">The base of the URI. Might end with "?" so the appended parameter values will be generated nicely.
    /// Null or empty values are not appended.</param>
    /// <param name="args">The arguments which consititute the URI after the base into a '?' delimited staring.</param>
    /// <param name="parameters">Extra tokens to be substituted with the supplied QueryArg-s.</param>
    public MappingUriBuilder(string baseUri, QueryArgs? args, params (QueryArg qa, string str)[] parameters)
    {
        this.queryArgs = args ?? new();
        // baseUri and parameters are captured once. Each call starts a new StringBuilder, so
        // repeated calls never append twice.
        this.uriTempalteBuilder = (QueryArgs qargs) =>
        {
            StringBuilder uriBuilder = new(baseUri);
            qargs.AppendParameterValuesToQuery(uriBuilder, parameters);
            return uriBuilder.ToString();
        };
    }

    /// <summary>
    /// Materalizes the URI, using the queryArgs as defaults and possibly modified by extraTokens.
    /// </summary>
    /// <param name="extraTokens">The extra tokens to be combined with the defaults.</param>
    public string MaterializeUri(params (QueryArg, string)[] extraTokens)
    {
        // The copy lets the extra tokens override the defaults for this call only.
        QueryArgs args = new(queryArgs);
        foreach ((QueryArg qa, string val) in extraTokens) 
            args[qa] = val;
        return uriTempalteBuilder(args);
    }
}
