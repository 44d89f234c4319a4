using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Diagnostics.CodeAnalysis;
/// <summary>Specifies the types of members that are dynamically accessed.</summary>
[Flags]
#nullable enable
enum DynamicallyAccessedMemberTypes
{
  /// <summary>Specifies all members.</summary>
  All = -1, // 0xFFFFFFFF
  /// <summary>Specifies no members.</summary>
  None = 0x00000000, // 0x00000000
  /// <summary>
  /// Specifies the default, parameterless public constructor.
  /// </summary>
  PublicParameterlessConstructor = 0x00000001, // 0x00000001
  /// <summary>Specifies all public constructors.</summary>
  PublicConstructors = 0x00000003, // 0x00000003
  /// <summary>Specifies all non-public constructors.</summary>
  NonPublicConstructors = 0x00000004, // 0x00000004
  /// <summary>Specifies all public methods.</summary>
  PublicMethods = 0x00000008, // 0x00000008
  /// <summary>Specifies all non-public methods.</summary>
  NonPublicMethods = 0x00000010, // 0x00000010
  /// <summary>Specifies all public fields.</summary>
  PublicFields = 0x00000020, // 0x00000020
  /// <summary>Specifies all non-public fields.</summary>
  NonPublicFields = 0x00000040, // 0x00000040
  /// <summary>Specifies all public nested types.</summary>
  PublicNestedTypes = 0x00000080, // 0x00000080
  /// <summary>Specifies all non-public nested types.</summary>
  NonPublicNestedTypes = 0x00000100, // 0x00000100
  /// <summary>Specifies all public properties.</summary>
  PublicProperties = 0x00000200, // 0x00000200
  /// <summary>Specifies all non-public properties.</summary>
  NonPublicProperties = 0x00000400, // 0x00000400
  /// <summary>Specifies all public events.</summary>
  PublicEvents = 0x00000800, // 0x00000800
  /// <summary>Specifies all non-public events.</summary>
  NonPublicEvents = 0x00001000, // 0x00001000
  /// <summary>Specifies all interfaces implemented by the type.</summary>
  Interfaces = 0x00002000, // 0x00002000
}
