/*
 * Converts thumbprint strings to and from Thumbprint XML elements and filters out blank ones.
 * ThumbprintToXml stores a string as an element's text, and ElementToThumbprint reads that text
 * back. IsNotBlank rejects null, empty or whitespace-only strings, so reading elements and then
 * filtering with it drops empty entries.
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

internal static class ThumbprintXml
{
  [Serializable]
  internal sealed class ThumbprintToXml : FSharpFunc<string, XElement>
  {
    [DebuggerNonUserCode]
    internal ThumbprintToXml()
    {
    }

    public override XElement Invoke(string thumbprint)
    {
      // The name has no namespace, so a reader must match a plain Thumbprint name.
      XName name = XName.Get("Thumbprint");
      string content = thumbprint;
      // A null thumbprint produces an empty element, which reads back as "" and is then rejected
      // by IsNotBlank.
      return new XElement(name, content);
    }

    internal static readonly ThumbprintToXml Instance = new ThumbprintToXml();
  }

  [Serializable]
  internal sealed class ElementToThumbprint : FSharpFunc<XElement, string>
  {
    [DebuggerNonUserCode]
    internal ElementToThumbprint()
    {
    }

    public override string Invoke(XElement element)
    {
      // Value concatenates all descendant text and does not trim surrounding whitespace.
      return element.Value;
    }

    internal static readonly ElementToThumbprint Instance = new ElementToThumbprint();
  }

  [Serializable]
  internal sealed class IsNotBlank : FSharpFunc<string, bool>
  {
    [DebuggerNonUserCode]
    internal IsNotBlank()
    {
    }

    public override bool Invoke(string x)
    {
      // For example, "" and "  " give false, and "AB12" gives true.
      return !string.IsNullOrWhiteSpace(x);
    }

    internal static readonly IsNotBlank Instance = new IsNotBlank();
  }
}
