/*
 * Three stateless F# function objects, each taking a dictionary entry keyed by string and
 * returning its WebSpaceDomainRecord value while dropping the key. For any entry the three give
 * the same result; for example, an entry ("a", r) yields r. Each exposes a shared Instance, so
 * callers reuse one object instead of allocating per use. Mapping one of them over a dictionary of
 * domain records gives just the records, in the dictionary's enumeration order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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

internal static class DomainRecordMapping
{
  [Serializable]
  internal sealed class DomainRecordOfPair : FSharpFunc<KeyValuePair<string, WebSpaceDomainRecord>, WebSpaceDomainRecord>
  {
    [DebuggerNonUserCode]
    internal DomainRecordOfPair()
    {
    }

    public override WebSpaceDomainRecord Invoke(KeyValuePair<string, WebSpaceDomainRecord> x)
    {
      // The key is discarded, and a null value is returned as is because no check is made.
      return x.Value;
    }

    /// <summary>
    /// The object holds no state, so one shared instance serves every caller.
    /// </summary>
    internal static readonly DomainRecordOfPair Instance = new DomainRecordOfPair();
  }

  [Serializable]
  internal sealed class DomainRecordOfEntry : FSharpFunc<KeyValuePair<string, WebSpaceDomainRecord>, WebSpaceDomainRecord>
  {
    [DebuggerNonUserCode]
    internal DomainRecordOfEntry()
    {
    }

    public override WebSpaceDomainRecord Invoke(KeyValuePair<string, WebSpaceDomainRecord> x)
    {
      // Gives the same result as DomainRecordOfPair.Invoke for any entry.
      return x.Value;
    }

    /// <summary>
    /// A stateless singleton, like DomainRecordOfPair.Instance.
    /// </summary>
    internal static readonly DomainRecordOfEntry Instance = new DomainRecordOfEntry();
  }

  [Serializable]
  internal sealed class DomainRecordOfItem : FSharpFunc<KeyValuePair<string, WebSpaceDomainRecord>, WebSpaceDomainRecord>
  {
    [DebuggerNonUserCode]
    internal DomainRecordOfItem()
    {
    }

    public override WebSpaceDomainRecord Invoke(KeyValuePair<string, WebSpaceDomainRecord> x)
    {
      // An identical projection; keep the three in step if callers rely on them matching.
      return x.Value;
    }

    internal static readonly DomainRecordOfItem Instance = new DomainRecordOfItem();
  }
}
