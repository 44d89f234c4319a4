using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Authorization.DiscoveryEvaluator
{
  /// <summary>
  /// Immutable set of three editor flags. Equality, hashing and ordering all use the three flags,
  /// in the order CanEditBase, CanAuthorizePerSpace, CanAuthorizePerUser.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class SharedConnectorsEditorPermissionFlags : System.IEquatable<SharedConnectorsEditorPermissionFlags>, System.Collections.IStructuralEquatable, System.IComparable<SharedConnectorsEditorPermissionFlags>, System.IComparable, System.Collections.IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool editBaseFlag;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool authorizePerSpaceFlag;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool authorizePerUserFlag;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public bool CanEditBase
    {
      [DebuggerNonUserCode]
      get
      {
        return this.editBaseFlag;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public bool CanAuthorizePerSpace
    {
      [DebuggerNonUserCode]
      get
      {
        return this.authorizePerSpaceFlag;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public bool CanAuthorizePerUser
    {
      [DebuggerNonUserCode]
      get
      {
        return this.authorizePerUserFlag;
      }
    }

    /// <summary>
    /// No member writes these fields after construction, so equality and hash codes stay stable
    /// while an instance is used as a key.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SharedConnectorsEditorPermissionFlags))]
    public SharedConnectorsEditorPermissionFlags(bool canEditBase, bool canAuthorizePerSpace, bool canAuthorizePerUser)
    {
      this.editBaseFlag = canEditBase;
      this.authorizePerSpaceFlag = canAuthorizePerSpace;
      this.authorizePerUserFlag = canAuthorizePerUser;
    }

    public override string ToString()
    {
      // Uses F#'s structured %+A formatting, which prints the field names with their values.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SharedConnectorsEditorPermissionFlags, string>>(new PrintfFormat<FSharpFunc<SharedConnectorsEditorPermissionFlags, string>, Unit, string, string, SharedConnectorsEditorPermissionFlags>("%+A")).Invoke(this);
    }

    public int CompareTo(SharedConnectorsEditorPermissionFlags obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Fields compare in declaration order, and false sorts before true. For example, (false,
          // true, true) sorts before (true, false, false).
          int num = this.CanEditBase.CompareTo(obj.CanEditBase);
          if (num < 0)
          {
            return num;
          }
          else if (num > 0)
          {
            return num;
          }
          else
          {
            num = this.CanAuthorizePerSpace.CompareTo(obj.CanAuthorizePerSpace);
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            else
            {
              num = this.CanAuthorizePerUser.CompareTo(obj.CanAuthorizePerUser);
              if (num < 0)
              {
                return num;
              }
              else
              {
                if (num > 0)
                {
                  return num;
                }
                else
                {
                  return 0;
                }
              }
            }
          }
        }
        else
        {
          // A null argument sorts before any instance.
          return 1;
        }
      }
      else if (obj != null)
      {
        return -1;
      }
      else
      {
        return 0;
      }
    }

    public int CompareTo(object obj)
    {
      // The cast throws InvalidCastException for an object of another type. A null passes through
      // and compares as greater.
      return this.CompareTo((SharedConnectorsEditorPermissionFlags)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // The cast runs before the type test, so an object of another type throws here. Only null
      // reaches the return of 1 below.
      SharedConnectorsEditorPermissionFlags sharedConnectorsEditorPermissionFlag = (SharedConnectorsEditorPermissionFlags)obj;
      if (this != null)
      {
        if (!(obj is SharedConnectorsEditorPermissionFlags))
        {
          return 1;
        }
        else
        {
          // The comparer argument is not consulted; the flags compare directly.
          int num = this.CanEditBase.CompareTo(sharedConnectorsEditorPermissionFlag.CanEditBase);
          if (num < 0)
          {
            return num;
          }
          else
          {
            if (num > 0)
            {
              return num;
            }
            num = this.CanAuthorizePerSpace.CompareTo(sharedConnectorsEditorPermissionFlag.CanAuthorizePerSpace);
            if (num < 0)
            {
              return num;
            }
            else
            {
              if (num > 0)
              {
                return num;
              }
              else
              {
                return this.CanAuthorizePerUser.CompareTo(sharedConnectorsEditorPermissionFlag.CanAuthorizePerUser);
              }
            }
          }
        }
      }
      else
      {
        if (!(obj is SharedConnectorsEditorPermissionFlags))
        {
          return 0;
        }
        else
        {
          return -1;
        }
      }
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        // Fields are folded in reverse order, last field first. For example, with
        // CanAuthorizePerUser true, the first step gives -1640531527 + 1 = -1640531526. Arithmetic
        // wraps on overflow rather than throwing.
        num = -1640531527 + ((this.CanAuthorizePerUser ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.CanAuthorizePerSpace ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.CanEditBase ? 1 : 0) + ((num << 6) + (num >> 2)));
        return num;
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      // Equal flag sets always produce equal hash codes, matching Equals.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(SharedConnectorsEditorPermissionFlags obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        // The parameter is already typed, so this test only rejects null.
        if (!(obj is SharedConnectorsEditorPermissionFlags))
        {
          return false;
        }
        else
        {
          if (this.CanEditBase != obj.CanEditBase)
          {
            return false;
          }
          else
          {
            if (this.CanAuthorizePerSpace != obj.CanAuthorizePerSpace)
            {
              return false;
            }
            else
            {
              return this.CanAuthorizePerUser == obj.CanAuthorizePerUser;
            }
          }
        }
      }
      else
      {
        return !(obj is SharedConnectorsEditorPermissionFlags);
      }
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      SharedConnectorsEditorPermissionFlags sharedConnectorsEditorPermissionFlag = this;
      SharedConnectorsEditorPermissionFlags sharedConnectorsEditorPermissionFlag1 = obj as SharedConnectorsEditorPermissionFlags;
      if (sharedConnectorsEditorPermissionFlag1 != null)
      {
        // Any argument that is not a flags instance, including null, compares unequal.
        return sharedConnectorsEditorPermissionFlag.Equals(sharedConnectorsEditorPermissionFlag1, comp);
      }
      else
      {
        return false;
      }
    }

    public bool Equals(SharedConnectorsEditorPermissionFlags obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          if (this.CanEditBase != obj.CanEditBase)
          {
            return false;
          }
          else
          {
            if (this.CanAuthorizePerSpace != obj.CanAuthorizePerSpace)
            {
              return false;
            }
            else
            {
              return this.CanAuthorizePerUser == obj.CanAuthorizePerUser;
            }
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    public sealed override bool Equals(object obj)
    {
      // Null or another type is never equal.
      SharedConnectorsEditorPermissionFlags sharedConnectorsEditorPermissionFlag = obj as SharedConnectorsEditorPermissionFlags;
      if (sharedConnectorsEditorPermissionFlag != null)
      {
        return this.Equals(sharedConnectorsEditorPermissionFlag);
      }
      else
      {
        return false;
      }
    }
  }
}
