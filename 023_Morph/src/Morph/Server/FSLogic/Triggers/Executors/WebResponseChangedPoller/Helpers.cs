/*
 * Small shared checks used by the web-response pollers.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using App.Connectors;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Ply;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
  internal static class Helpers
  {
    /// <summary>
    /// HttpClient reports a timeout as a TaskCanceledException wrapping a TimeoutException; a plain
    /// cancellation returns false.
    /// </summary>
    internal static bool isHttpTimeout(Exception ex) => ex is TaskCanceledException && ex.InnerException is TimeoutException;

    internal static string hashOfNone => PollerSettings.EmptyHash;

    /// <summary>
    /// No previous value means no change yet; Some "a" against "b" is true, and against "a" it is
    /// false.
    /// </summary>
    internal static bool evaluate(FSharpOption<string> previous, string current) => previous != null && !string.Equals(previous.Value, current);
  }
}
