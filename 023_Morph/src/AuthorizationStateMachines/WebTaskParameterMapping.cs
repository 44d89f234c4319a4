/*
 * Converts a web task's bound parameter into a JobParameter through one shared, stateless F#
 * function object. The name and value are copied across, and the third constructor argument is
 * always an empty string. For example, a bound parameter with name "x" and value "10" becomes
 * JobParameter("x", "10", "").
 */
using System;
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

internal static class WebTaskParameterMapping
{
  [Serializable]
  internal sealed class ToJobParameter : FSharpFunc<WebTaskBoundParameter, JobParameter>
  {
    [DebuggerNonUserCode]
    internal ToJobParameter()
    {
    }

    public override JobParameter Invoke(WebTaskBoundParameter x)
    {
      WebTaskBoundParameter parameterValue = x;
      string parameterName = parameterValue.parameterName;
      string parameterValue2 = parameterValue.parameterValue;
      // The third argument is fixed as empty for every parameter, so nothing from the bound
      // parameter reaches it.
      return new JobParameter(parameterName, parameterValue2, "");
    }

    /// <summary>
    /// Holds no state, so a single instance serves all calls.
    /// </summary>
    internal static readonly ToJobParameter Instance = new ToJobParameter();
  }
}
