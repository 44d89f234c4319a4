/*
 * Sets the two shared HttpRequestDetails defaults: a loopback value with both addresses
 * IPAddress.Loopback and the flag true, and an unknown-address value with both addresses
 * IPAddress.None and the flag false, each with its own empty dictionary.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Microsoft.Extensions.Primitives;

namespace App.Connectors {

  internal static class HttpRequestDetailsDefaults {

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitialisationCount;

    /// <summary>
    /// The runtime runs this once, on first use of this class, so the two defaults exist only from
    /// that point on.
    /// </summary>
    static HttpRequestDetailsDefaults() {
      Morph.Server.FSLogic.Models.UserSignIn.HttpRequestDetails.loopbackDefault = new Morph.Server.FSLogic.Models.UserSignIn.HttpRequestDetails(IPAddress.Loopback, IPAddress.Loopback, true, new Dictionary<string, StringValues>());
      // InitStage is set after each assignment, ending at 5 once both defaults exist.
      Morph.Server.FSLogic.Models.UserSignIn.HttpRequestDetails.InitStage = 4;
      Morph.Server.FSLogic.Models.UserSignIn.HttpRequestDetails.unknownAddressDefault = new Morph.Server.FSLogic.Models.UserSignIn.HttpRequestDetails(IPAddress.None, IPAddress.None, false, new Dictionary<string, StringValues>());
      Morph.Server.FSLogic.Models.UserSignIn.HttpRequestDetails.InitStage = 5;
    }
  }
}
