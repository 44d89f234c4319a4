using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Holds a target type and the member kinds it needs at run time. Both are stored as given in the
/// constructor and only read afterward.
/// </summary>
internal sealed class DynamicMemberRequirementAttribute : Attribute
{
	private Type kt;

	private DynamicallyAccessedMemberTypes ks;

	[DebuggerNonUserCode]
	public Type TargetType
	{
		[DebuggerNonUserCode]
		get
		{
			return kt;
		}
	}

	[DebuggerNonUserCode]
	public DynamicallyAccessedMemberTypes MemberTypes
	{
		[DebuggerNonUserCode]
		get
		{
			return ks;
		}
	}

	[DebuggerNonUserCode]
	public DynamicMemberRequirementAttribute(DynamicallyAccessedMemberTypes memberTypes, Type targetType)
	{
		ks = memberTypes;
		kt = targetType;
	}
}
