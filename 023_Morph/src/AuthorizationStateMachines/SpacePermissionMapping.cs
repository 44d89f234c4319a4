/*
 * Function objects over per-space effective permissions. The selectors read a space's normalized
 * name, its assigned roles, each role's RoleId, and whether the space appears explicitly in the
 * ACL. RoleIdAdder adds ids to a captured HashSet, and RoleIdConsumer wraps it to drop the bool
 * result. Iterating the roles of many spaces through the consumer therefore collects each distinct
 * RoleId once into that shared set. ExplicitAclSelector filters string-keyed entries down to the
 * spaces listed explicitly.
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

internal static class SpacePermissionMapping
{
  [CompilationMapping(SourceConstructFlags.Closure)]
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  internal static class SpaceNameNormalizedSelector
  {
    internal static string Invoke(SpaceEffectivePermissions x)
    {
      // Returns the stored field; no normalization happens here.
      return x.spaceNameNormalized;
    }
  }

  [Serializable]
  internal sealed class AssignedRolesSelector : FSharpFunc<SpaceEffectivePermissions, RoleEntity[]>
  {
    [DebuggerNonUserCode]
    internal AssignedRolesSelector()
    {
    }

    public override RoleEntity[] Invoke(SpaceEffectivePermissions x)
    {
      // Returns the array reference held by the record, so changes a caller makes to it are seen
      // through the record.
      return x.assignedRoles;
    }

    internal static readonly AssignedRolesSelector Instance = new AssignedRolesSelector();
  }

  [Serializable]
  internal sealed class RoleIdSelector : FSharpFunc<RoleEntity, RoleId>
  {
    [DebuggerNonUserCode]
    internal RoleIdSelector()
    {
    }

    public override RoleId Invoke(RoleEntity x)
    {
      return x.roleId;
    }

    internal static readonly RoleIdSelector Instance = new RoleIdSelector();
  }

  [Serializable]
  internal sealed class RoleIdAdder : FSharpFunc<RoleId, bool>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public HashSet<RoleId> objectArg;

    [DebuggerNonUserCode]
    internal RoleIdAdder(HashSet<RoleId> objectArg)
    {
      this.objectArg = objectArg;
    }

    public override bool Invoke(RoleId item)
    {
      // Returns false for a duplicate and leaves the set unchanged; for example, adding id A twice
      // gives true and then false, with one entry left.
      return objectArg.Add(item);
    }
  }

  [Serializable]
  internal sealed class RoleIdConsumer : FSharpFunc<RoleId, Unit>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<RoleId, bool> func1;

    [DebuggerNonUserCode]
    internal RoleIdConsumer(FSharpFunc<RoleId, bool> func1)
    {
      this.func1 = func1;
    }

    public override Unit Invoke(RoleId x)
    {
      // The bool is discarded so the wrapper fits an iteration that expects unit, and duplicates
      // are skipped silently.
      bool flag = func1.Invoke(x);
      return null;
    }
  }

  [Serializable]
  internal sealed class ExplicitAclSelector : FSharpFunc<KeyValuePair<string, SpaceEffectivePermissions>, bool>
  {
    [DebuggerNonUserCode]
    internal ExplicitAclSelector()
    {
    }

    public override bool Invoke(KeyValuePair<string, SpaceEffectivePermissions> x)
    {
      // The key is ignored; only the explicitlyPresentInAcl flag decides whether an entry is kept.
      return x.Value.explicitlyPresentInAcl;
    }

    internal static readonly ExplicitAclSelector Instance = new ExplicitAclSelector();
  }
}
