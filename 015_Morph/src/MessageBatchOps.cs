/*
 * Turns a batch of fetched Gmail message results into string results for one label, keeping each
 * failure in its slot. Successful messages pass through the gateway's ProcessMessage and then
 * MessageToString, while errors skip both steps.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;

static class MessageBatchOps {
  internal static Ply.Ply<FSharpResult<string,Exception>[]> 
  MapMessageResults( GmailGateway gateway
                   , GmLabel label
                   , FSharpResult<GmMessage, Exception>[] results
                   ) {
    if (results is null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
    int i;
    var cs = new FSharpResult<GmMessage, Exception>[results.Length];
    i = 0; foreach(var r in results) {
      // Errors are copied through unchanged, so the output keeps the input's length and order.
      cs[i] = r.IsOk
                  ? gateway.ProcessMessage(label, r.ResultValue)
                  : FSharpResult<GmMessage,Exception>.NewError(r.ErrorValue);
      ++i;
    }
    var ds = Array.ConvertAll( cs, 
                     e => e.IsOk
                          ? FSharpResult<string,Exception>.NewOk(gateway.MessageToString(e.ResultValue))
                          : FSharpResult<string,Exception>.NewError(e.ErrorValue));
    // The array is fully computed before being wrapped in the Ply.
    return new Ply.Ply<FSharpResult<string,Exception>[]>(ds);
  }
}
