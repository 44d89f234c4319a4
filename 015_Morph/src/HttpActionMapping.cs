/*
 * Turns the HTTP request held in the API server's authentication result into one row of fields for
 * an incoming-request action. ReadRequestContainerAsync yields the request container, or None for
 * accounts of other kinds. ExecuteRequestPly then returns an empty result for None, or hands the
 * container to BuildRequestResult. That method builds the body column first, followed by header
 * fields renamed through FieldNameMap, then request parameters, then one more record group. Every
 * field is made by CreateField or a ColumnBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static class HttpActionMapping
{
    internal static Type FieldType => LookupTables.StreamType;

    internal static IDictionary<string, string> FieldNameMap => LookupTables.Lookup;

    internal static string DefaultColumnName() => "body";

    /// <summary>
    /// Builds a one-cell column. An F# None arrives here as null and becomes an empty cell, not
    /// empty text.
    /// </summary>
    internal static Field CreateField(string name, FSharpOption<string> value)
    {
        var builder = new ColumnBuilder(name);
        if (value != null)
        {
            builder.Add(Cell.NewText(value.Value));
        }
        else
        {
            builder.AddNothing();
        }
        return builder.ToField();
    }

    /// <summary>
    /// Returns null, which is F# None, when the authenticated account is not an ApiAccountHmApi.
    /// Otherwise it awaits the container built from the auth result.
    /// </summary>
    internal static async Task<FSharpOption<IncomingRequestContainer>> ReadRequestContainerAsync(EvaluationContext ec, 
        IRunSessionInputContainerBuilder riir)
    {
        var roa = ec.ApiServerContext.AuthResult;
        var hmapi = roa.ApiAccount as ApiAccountHmApi;
        if (hmapi == null)
        {
            return null;
        }
        var container = await roa.Result.BuildRunSessionInputContainerAsync(riir).ConfigureAwait(false);
        return FSharpOption<IncomingRequestContainer>.Some(container);
    }

    internal static async Task<ActionResult> ExecuteRequestAsync(EvaluationContext ec, IncomingHttpRequestAction ia)
    {
        var pa = await ReadRequestContainerAsync(ec, ia).ConfigureAwait(false);
        return ExecuteRequestPly(ia, pa);
    }

    /// <summary>
    /// A None container gives an ActionResult with no fields, messages or warnings, so the action
    /// produces nothing rather than failing.
    /// </summary>
    internal static ActionResult ExecuteRequestPly(IncomingHttpRequestAction ia, FSharpOption<IncomingRequestContainer> incomingRequestContainer)
    {
        if (incomingRequestContainer != null)
        {
            var jf = BuildRequestResult(incomingRequestContainer.Value, ia);
            return jf;
        }
        return new ActionResult(new Field[]{}, Array.Empty<string>(), Array.Empty<Warning>(), null);
    }

    /// <summary>
    /// A header record is required, and the method throws without one. Output order is fixed: body,
    /// mapped headers, parameters, then the extra record's items. The LINQ sequences are deferred
    /// and only run at ToArray.
    /// </summary>
    internal static ActionResult BuildRequestResult(IncomingRequestContainer irc, 
        IncomingHttpRequestAction ia)
    {
        var lookup = irc.Records;
        if (lookup.TryGetValue(RunSessionInputDataRecord.HTTP_HEADER, out var hms))
        {
            var parms = lookup.TryGetValue(
                RunSessionInputDataRecord.PARAMETER, out var pms)
                ? pms.Items.Select(p => CreateField(p.Name, p.Value))
                : Enumerable.Empty<Field>();
            var extraFields = lookup.TryGetValue(
                StringLookup.LookupString(-1667722141), out var ems)
                ? ems.Items.Select(e => CreateField(e.Name, e.Value))
                : Enumerable.Empty<Field>();
            // A header whose name is not a key of FieldNameMap maps to null and is filtered out.
            // For example, a header missing from the map adds no field.
            var relevantRecords = hms.Items
                .Select(hm =>
                    FieldNameMap.TryGetValue(hm.Name, out var colName)
                        ? CreateField(colName, hm.Value)
                        : null)
                .Where(f => f != null);
            var body = new ColumnBuilder(DefaultColumnName());
            // The body comes from the first source present: the BODY record, then irc.Body, then
            // an empty cell. A BODY record without a content item throws. Empty body text is
            // stored as an empty cell, not as "".
            if (lookup.TryGetValue(RunSessionInputDataRecord.BODY, out var bo))
            {
                var bv = bo.GetValueOption(RunSessionInputValueItem.BODY_CONTENT);
                if (bv == null)
                {
                    throw new Exception("NO BODY IS NOT ALLOWED");
                }
                var bvv = bv.Value;
                var bodycontent = bvv.Value;
                if (bodycontent != null)
                {
                    var bodyText = bodycontent.Value;
                    if (bodyText.Length > 0)
                    {
                        body.Add(Cell.NewText(bodyText));
                    }
                    else
                    {
                        body.AddNothing();
                    }
                }
                else
                {
                    body.AddNothing();
                }
            }
            else if (irc.Body != null)
            {
                var b = irc.Body;
                var bval = b.Value;
                body.Add(Cell.NewText(bval));
            }
            else
            {
                body.AddNothing();
            }

            // The body field goes first, so it is always the first column, even when it holds
            // nothing.
            var pf = new[] {body.ToField()}
                .Concat(relevantRecords)
                .Concat(parms)
                .Concat(extraFields)
                .ToArray();
            return new ActionResult(ia.NewFields(pf), Array.Empty<string>(), Array.Empty<Warning>(), null);
        }
        throw new Exception("BUGBUG");
    }
}
