/*
 * Supplies F# function objects for reading and writing space storage locations, and for wrapping
 * curried string functions. LocationFromXml reads an element's Type attribute and builds the
 * matching LocationBase subtype, and it fails on any other type. LocationCollectionAdder and
 * LocationToXmlAppender are per-item actions: the first adds a location to a captured
 * LocationsCollection, the second appends the location's XML under a captured element. The
 * StringCompose classes apply a curried string function one argument at a time and wrap each
 * partial result. A three-argument function therefore becomes the chain StringCompose3, then
 * StringCompose2, then StringPipelineThird, which returns the final string after three Invoke
 * calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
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
using Helper = Morph.Server.FSLogic.Helpers.Helper;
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

internal static class LocationMapping
{
  [Serializable]
  internal sealed class StringPipeline : FSharpFunc<string, string>
  {
    /// <summary>
    /// The wrapped one-argument function, to which Invoke forwards.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> InnerFunction;

    [DebuggerNonUserCode]
    internal StringPipeline(FSharpFunc<string, string> innerFunction)
    {
      this.InnerFunction = innerFunction;
    }

    public override string Invoke(string input)
    {
      // Forwards unchanged, so any exception from the inner function surfaces here.
      return InnerFunction.Invoke(input);
    }
  }

  [Serializable]
  internal sealed class StringCompose1 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> FirstFunction;

    [DebuggerNonUserCode]
    internal StringCompose1(FSharpFunc<string, FSharpFunc<string, string>> firstFunction)
    {
      this.FirstFunction = firstFunction;
    }

    public override FSharpFunc<string, string> Invoke(string input)
    {
      // Applies only the first argument; the partial result waits for the second.
      FSharpFunc<string, string> inner = FirstFunction.Invoke(input);
      // Wrapping keeps the result equal to the direct call: result.Invoke(b) returns the same
      // string as FirstFunction.Invoke(a).Invoke(b).
      return new StringPipeline(inner);
    }
  }

  [Serializable]
  internal sealed class StringPipelineThird : FSharpFunc<string, string>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, string> InnerFunction;

    [DebuggerNonUserCode]
    internal StringPipelineThird(FSharpFunc<string, string> innerFunction)
    {
      this.InnerFunction = innerFunction;
    }

    public override string Invoke(string input)
    {
      return InnerFunction.Invoke(input);
    }
  }

  [Serializable]
  internal sealed class StringCompose2 : FSharpFunc<string, FSharpFunc<string, string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;

    [DebuggerNonUserCode]
    internal StringCompose2(FSharpFunc<string, FSharpFunc<string, string>> innerFunction)
    {
      this.InnerFunction = innerFunction;
    }

    public override FSharpFunc<string, string> Invoke(string input)
    {
      FSharpFunc<string, string> inner = InnerFunction.Invoke(input);
      // After this, Invoke(c) on the returned object yields f(a)(b)(c), where f is the function
      // held by the StringCompose3 that built this instance.
      return new StringPipelineThird(inner);
    }
  }

  [Serializable]
  internal sealed class StringCompose3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> FirstFunction;

    [DebuggerNonUserCode]
    internal StringCompose3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> firstFunction)
    {
      this.FirstFunction = firstFunction;
    }

    public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string input)
    {
      FSharpFunc<string, FSharpFunc<string, string>> inner = FirstFunction.Invoke(input);
      // Trace for a function f: Invoke(a) here gives a StringCompose2 holding f(a), whose
      // Invoke(b) gives a StringPipelineThird holding f(a)(b).
      return new StringCompose2(inner);
    }
  }

  [Serializable]
  internal sealed class LocationFromXml : FSharpFunc<XElement, LocationBase>
  {
    [DebuggerNonUserCode]
    internal LocationFromXml()
    {
    }

    public override LocationBase Invoke(XElement xloc)
    {
      // The Type attribute selects the concrete location. string.Equals is ordinal and
      // case-sensitive, so "localdrive" would not match "LocalDrive".
      string text = Helper.xattr(xloc, "Type");
      if (string.Equals(text, "LocalDrive"))
      {
        // A local drive needs only the Drive value read from the element.
        return new LocationLocalDrive(Helper.xstr(xloc, "Drive"));
      }
      if (string.Equals(text, "MappedDrive"))
      {
        // A mapped drive's parsing is left to its own NewFromXml.
        return LocationMappedDrive.NewFromXml(xloc);
      }
      // PublicFolder carries no data. Any other Type raises an exception whose message names the
      // value; for example, Type="Cloud" fails with "Space location type Cloud is not supported".
      return string.Equals(text, "PublicFolder") ? new LocationPublicFolder() : PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, LocationBase>, LocationBase>(new PrintfFormat<FSharpFunc<string, LocationBase>, Unit, string, LocationBase, string>("Space location type %s is not supported")).Invoke(text);
    }

    /// <summary>
    /// Stateless, so a single shared instance is used.
    /// </summary>
    internal static readonly LocationFromXml Instance = new LocationFromXml();
  }

  [Serializable]
  internal sealed class LocationCollectionAdder : FSharpFunc<LocationBase, Unit>
  {
    /// <summary>
    /// No constructor sets this field, so it must be assigned before Invoke runs, or the Add call
    /// fails with a null reference.
    /// </summary>
    public LocationsCollection collection;

    public override Unit Invoke(LocationBase item)
    {
      this.collection.Add(item);
      return null;
    }
  }

  [Serializable]
  internal sealed class LocationToXmlAppender : FSharpFunc<LocationBase, Unit>
  {
    public XElement elem;

    [DebuggerNonUserCode]
    internal LocationToXmlAppender(XElement elem)
    {
      this.elem = elem;
    }

    public override Unit Invoke(LocationBase x)
    {
      // Each location serializes itself as an element named Location and is appended in call
      // order.
      XElement content = x.ToXml("Location");
      elem.Add(content);
      // Returns unit, which is null in .NET.
      return null;
    }
  }
}
