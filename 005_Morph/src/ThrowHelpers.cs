/*
 * Builds and throws exceptions for file-format, parsing and system failures; every method throws
 * at once and never returns normally. Message text comes from StringResolver.Lookup by integer
 * key, joined with the failing value.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;

internal static class ThrowHelpers {

  /// <summary>
  /// NoInlining keeps this throw path and its message building out of each caller's compiled body.
  /// The same holds for every method below.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowBadFileFormat(
    int fileFormatVer) {
    
#nullable disable
    // The looked-up prefix is followed by the version in decimal, so version 3 appends "3".
    throw new FileFormatException(StringResolver.Lookup(-1523375814) + fileFormatVer.ToString());
#nullable restore
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowSystemFailure(
    int code) {
    // The code sits between two looked-up fragments.
    throw new SystemFailureException($"{StringResolver.Lookup(-1523375870)}{code}{StringResolver.Lookup(-1523375892)}");
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowUnexpectedXmlNode(
    XmlReader reader) {
    // Reports the node type and qualified name of the reader's current node.
    throw new SystemFailureException($"{StringResolver.Lookup(-1523375969)}{reader.NodeType}{StringResolver.Lookup(-1523376054)}{XmlReaderExtensions.GetQualifiedName(reader)}");
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowUnexpectedSpan(
    ReadOnlySpan<char> span,
    int position) {
    // span.ToString copies the characters into a string so they can be embedded, followed by the
    // position.
    throw new Exception($"{StringResolver.Lookup(-1523376067)}{span.ToString()}{StringResolver.Lookup(-1523376116)}{position}{StringResolver.Lookup(-1523374987)}");
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowGenericFailure() {
    
#nullable disable
    // This is a plain Exception, so handlers that catch only FileFormatException will not catch
    // it.
    throw new Exception(StringResolver.Lookup(-1523374829));
#nullable restore
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowInvalidFormatValue(int value) {
    throw new FileFormatException(StringResolver.Lookup(-1523359768) + value.ToString());
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowTruncatedFile() {
    throw new FileFormatException(StringResolver.Lookup(-1523359866));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowMissingFormatData() {
    throw new FileFormatException(StringResolver.Lookup(-1523359956));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowInvalidFormatString(string text) {
    // The text is wrapped between two fragments, and a null text adds nothing to the message.
    throw new FileFormatException(StringResolver.Lookup(-1523360081) + text + StringResolver.Lookup(-1523360189));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void ThrowInvalidFormatOffset(int offset) {
    
#nullable disable
    throw new FileFormatException(StringResolver.Lookup(-1523360204) + offset.ToString());
#nullable restore
  }
}
