/*
 * Defines an attribute that records a member-kind flag set and a target type, both fixed at
 * construction and read back through get-only properties; DebuggerNonUserCode makes the debugger
 * treat these members as non-user code.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Diagnostics.CodeAnalysis;
// To create `DynamicDependency`, which is not supported in netframework
class DynamicDependencyAttribute : Attribute
{
  private DynamicallyAccessedMemberTypes memberTypes;
  private Type type;
  [DebuggerNonUserCode]
  public DynamicDependencyAttribute(DynamicallyAccessedMemberTypes MemberType, Type Type)
  {
    this.memberTypes = MemberType;
    this.type = Type;
  }
  [DebuggerNonUserCode]
  public Type Type
  {
    [DebuggerNonUserCode]
    get => this.type;
  }
  [DebuggerNonUserCode]
  public DynamicallyAccessedMemberTypes MemberType
  {
    [DebuggerNonUserCode]
    get => this.memberTypes;
  }
}
