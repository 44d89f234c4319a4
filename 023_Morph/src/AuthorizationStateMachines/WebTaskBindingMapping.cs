/*
 * Function objects for web task parameter bindings. BoundParameterName returns the parameter's
 * name only when the binding source is the union case with tag 5, and None otherwise. BindingToXml
 * and BindingFromXml convert a binding to an element named Binding and back, leaving the work to
 * the binding type's own methods. Choosing over bindings with BoundParameterName yields the names
 * of parameters bound from that one source kind.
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

internal static class WebTaskBindingMapping
{
  [Serializable]
  internal sealed class BoundParameterName : FSharpFunc<WebTaskParameterBinding, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal BoundParameterName()
    {
    }

    public override FSharpOption<string> Invoke(WebTaskParameterBinding x)
    {
      // Tag is the union case's index, so only case 5 matches; reordering the union's cases would
      // change which bindings are picked.
      if (x.bindingSource.Tag == 5)
      {
        return FSharpOption<string>.Some(x.parameter.name);
      }
      return null;
    }

    internal static readonly BoundParameterName Instance = new BoundParameterName();
  }

  [Serializable]
  internal sealed class BindingToXml : FSharpFunc<WebTaskParameterBinding, XElement>
  {
    [DebuggerNonUserCode]
    internal BindingToXml()
    {
    }

    public override XElement Invoke(WebTaskParameterBinding x)
    {
      // The element name Binding must match what the reader expects when the list is parsed back.
      return x.ToXml("Binding");
    }

    internal static readonly BindingToXml Instance = new BindingToXml();
  }

  [Serializable]
  internal sealed class BindingFromXml : FSharpFunc<XElement, WebTaskParameterBinding>
  {
    [DebuggerNonUserCode]
    internal BindingFromXml()
    {
    }

    public override WebTaskParameterBinding Invoke(XElement data)
    {
      // Parsing, and any failure on malformed input, is left to NewFromXml.
      return WebTaskParameterBinding.NewFromXml(data);
    }

    internal static readonly BindingFromXml Instance = new BindingFromXml();
  }
}
