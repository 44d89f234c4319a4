/*
 * Holds two F# function objects for writing a space's authentication settings into XML.
 * AuthenticationToXml turns a SpaceAuthentication into an XElement with a captured ICryptor, and
 * AuthListAppender appends a given element to a captured parent element. Mapping authentications
 * through the first and feeding each result to the second fills the parent list in input order.
 * The cryptor and the parent are fixed when each object is built and are shared by every call.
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
using System.Xml.Linq;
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

internal static class AuthenticationMapping
{
  [Serializable]
  internal sealed class AuthenticationToXml : FSharpFunc<SpaceAuthentication, XElement>
  {
    /// <summary>
    /// Passed unchanged to ToXml on every call, so one converter encodes every authentication with
    /// the same cryptor.
    /// </summary>
    public ICryptor cryptor;

    [DebuggerNonUserCode]
    internal AuthenticationToXml(ICryptor cryptor)
    {
      this.cryptor = cryptor;
    }

    public override XElement Invoke(SpaceAuthentication c)
    {
      return c.ToXml(this.cryptor);
    }
  }

  [Serializable]
  internal sealed class AuthListAppender : FSharpFunc<XElement, Unit>
  {
    public XElement configuredAuthList;

    [DebuggerNonUserCode]
    internal AuthListAppender(XElement configuredAuthList)
    {
      this.configuredAuthList = configuredAuthList;
    }

    public override Unit Invoke(XElement content)
    {
      // Mutates the captured element in place; each call adds after the earlier children, so child
      // order follows call order.
      configuredAuthList.Add(content);
      // F# represents unit as null in .NET, so callers use this only for its side effect.
      return null;
    }
  }
}
