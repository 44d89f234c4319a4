/*
 * Projections over license packs. LicensePackToItem wraps an engine LicensePack in a
 * LicensePackItem, and the static helpers either select a pack's Fingerprint or return their
 * argument unchanged, which gives a key and a value for each pack. ValidSpacePackConsumerItem and
 * WrongSpacePackConsumerItem each return Some for their own AdvancedSpacePack case and None
 * otherwise. Choosing over the same list with each of them therefore splits it into valid consumer
 * items and wrong packs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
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

internal static class Projections
{
  [Serializable]
  internal sealed class LicensePackToItem : FSharpFunc<Morph.Engine.Licensing.Types.LicensePack, LicensePackItem>
  {
    [DebuggerNonUserCode]
    internal LicensePackToItem()
    {
    }

    public override LicensePackItem Invoke(Morph.Engine.Licensing.Types.LicensePack x)
    {
      // Builds a new wrapper on every call, with no caching.
      return new LicensePackItem(x);
    }

    internal static readonly LicensePackToItem Instance = new LicensePackToItem();
  }

  [CompilationMapping(SourceConstructFlags.Closure)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  internal static class LicensePackItemName
  {
    internal static string Invoke(LicensePackItem x)
    {
      // The Fingerprint of a LicensePackItem is the key this helper returns.
      return x.Fingerprint;
    }
  }

  [CompilationMapping(SourceConstructFlags.Closure)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  internal static class Identity
  {
    internal static LicensePackItem Invoke(LicensePackItem x)
    {
      return x;
    }
  }

  [CompilationMapping(SourceConstructFlags.Closure)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  internal static class SpacePackName
  {
    internal static string Invoke(AdvancedSpacePack x)
    {
      // Reads through PackData on the base type, so it works for every AdvancedSpacePack case; a
      // null PackData throws here.
      return x.PackData.Fingerprint;
    }
  }

  [CompilationMapping(SourceConstructFlags.Closure)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  internal static class PassThrough
  {
    internal static AdvancedSpacePack Invoke(AdvancedSpacePack x)
    {
      return x;
    }
  }

  [Serializable]
  internal sealed class ValidSpacePackConsumerItem : FSharpFunc<AdvancedSpacePack, FSharpOption<ConsumerSpacesLicensePackItem>>
  {
    [DebuggerNonUserCode]
    internal ValidSpacePackConsumerItem()
    {
    }

    public override FSharpOption<ConsumerSpacesLicensePackItem> Invoke(AdvancedSpacePack pack)
    {
      // The type test picks the Valid case, so the cast that follows cannot fail.
      if (pack is AdvancedSpacePack.Valid)
      {
        AdvancedSpacePack.Valid valid = (AdvancedSpacePack.Valid)(object)pack;
        return FSharpOption<ConsumerSpacesLicensePackItem>.Some(valid.item);
      }
      // F# None is null, so a choose over this function drops every pack that is not Valid.
      return null;
    }

    internal static readonly ValidSpacePackConsumerItem Instance = new ValidSpacePackConsumerItem();
  }

  [Serializable]
  internal sealed class WrongSpacePackConsumerItem : FSharpFunc<AdvancedSpacePack, FSharpOption<WrongConsumerSpacePack>>
  {
    [DebuggerNonUserCode]
    internal WrongSpacePackConsumerItem()
    {
    }

    public override FSharpOption<WrongConsumerSpacePack> Invoke(AdvancedSpacePack pack)
    {
      // Mirrors the Valid selector, but for the Wrong case.
      if (pack is AdvancedSpacePack.Wrong)
      {
        AdvancedSpacePack.Wrong wrong = (AdvancedSpacePack.Wrong)(object)pack;
        return FSharpOption<WrongConsumerSpacePack>.Some(wrong.item);
      }
      // Returns None for every pack that is not Wrong.
      return null;
    }

    internal static readonly WrongSpacePackConsumerItem Instance = new WrongSpacePackConsumerItem();
  }
}
