/*
 * Two predicates over aggregated web tasks, used for filtering. ExcludeWebTask keeps every task
 * except the one whose id equals a captured WebTaskId. MatchProjectPath keeps the tasks whose
 * normalized project path equals a captured string. Each fixes its comparison value at
 * construction and can be reused for many calls.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Channels;
using System.Xml.XPath;
using IcedTasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Microsoft.FSharp.Reflection;
using Morph.Scheduler;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Projects;
using Morph.Server.FSLogic.Models.SettingsEntities;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Morphx;
using Morph.Server.FSLogic.Operations;
using Morph.Server.FSLogic.Parsers;
using Morph.Server.FSLogic.Reporting;
using Morph.Server.FSLogic.Validators;
using Newtonsoft.Json.Linq;

namespace AuthorizationStateMachines;

internal static class WebTaskFilters
{
  [Serializable]
  internal sealed class ExcludeWebTask : FSharpFunc<WebTaskAggregated, bool>
  {
    /// <summary>
    /// The id to leave out; every other task passes.
    /// </summary>
    public WebTaskId except;

    [DebuggerNonUserCode]
    internal ExcludeWebTask(WebTaskId except)
    {
      this.except = except;
    }

    public override bool Invoke(WebTaskAggregated x)
    {
      WebTaskId wtaskId = x.webTask.WtaskId;
      // Compares the ids structurally, by value, so a separately built id with the same contents
      // is still excluded.
      return !((IStructuralEquatable)wtaskId).Equals(except, LanguagePrimitives.GenericEqualityComparer);
    }
  }

  [Serializable]
  internal sealed class MatchProjectPath : FSharpFunc<WebTaskAggregated, bool>
  {
    public string normalizedProjectPath;

    [DebuggerNonUserCode]
    internal MatchProjectPath(string normalizedProjectPath)
    {
      this.normalizedProjectPath = normalizedProjectPath;
    }

    public override bool Invoke(WebTaskAggregated item)
    {
      // A None path is null, so tasks with no normalized path never match.
      if (item.webTask.WtaskData.NormalizedPath != null)
      {
        // Ordinal, case-sensitive comparison, so the captured path must be normalized the same way
        // as the stored paths.
        return string.Equals(item.webTask.WtaskData.NormalizedPath.Value, normalizedProjectPath);
      }
      return false;
    }
  }
}
