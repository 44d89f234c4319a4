/*
 * Carries a target type and a set of member kinds as an attribute; both are fixed at construction
 * and exposed through get-only properties.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

internal sealed class DynamicMemberRequirementAttribute : Attribute
{
	private Type _targetType;

	private DynamicallyAccessedMemberTypes _memberTypes;

	[DebuggerNonUserCode]
	public Type TargetType
	{
		[DebuggerNonUserCode]
		get
		{
			return _targetType;
		}
	}

	[DebuggerNonUserCode]
	public DynamicallyAccessedMemberTypes MemberTypes
	{
		[DebuggerNonUserCode]
		get
		{
			return _memberTypes;
		}
	}

	/// <summary>
	/// Takes the member kinds first and the type second; targetType is stored as given, null
	/// included.
	/// </summary>
	[DebuggerNonUserCode]
	public DynamicMemberRequirementAttribute(DynamicallyAccessedMemberTypes memberTypes, Type targetType)
	{
		_memberTypes = memberTypes;
		_targetType = targetType;
	}
}
