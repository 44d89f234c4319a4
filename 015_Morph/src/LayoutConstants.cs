/*
 * Holds fixed layout numbers and lookup tables as parameterless members, with each table taken
 * from SasRecordReader. Every LayoutValue method returns a literal and has no state or input, so
 * each call gives the same number, and a change here reaches every caller at once.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

/// <summary>
/// AutoOpen lets F# code that opens the enclosing namespace use these members without naming the
/// module.
/// </summary>
[AutoOpen]
[CompilationMapping(SourceConstructFlags.Module)]
internal static class LayoutConstants
{
	/// <summary>
	/// Each table property reads the SasRecordReader member again on every get instead of storing
	/// it, so this class holds no fields of its own.
	/// </summary>
	internal static byte[] FirstTable => SasRecordReader.MagicBytes;

	/// <summary>
	/// Nothing here checks these numbers against each other or against the tables, so callers get
	/// exactly the literal written.
	/// </summary>
	internal static int LayoutValue01() => 288;

	internal static byte[] SecondTable => SasRecordReader.TagByteA;

	internal static int LayoutValue02() => 32;

	internal static int LayoutValue03() => 1;

	internal static int LayoutValue04() => 4;

	internal static byte[] ThirdTable => SasRecordReader.TagByteB;

	internal static int LayoutValue05() => 35;

	internal static int LayoutValue06() => 1;

	internal static int LayoutValue07() => 4;

	internal static int LayoutValue08() => 37;

	internal static int LayoutValue09() => 1;

	internal static int LayoutValue10() => 70;

	internal static int LayoutValue11() => 1;

	internal static int LayoutValue12() => 39;

	internal static int LayoutValue13() => 1;

	internal static int LayoutValue14() => 92;

	internal static int LayoutValue15() => 64;

	internal static int LayoutValue16() => 156;

	internal static int LayoutValue17() => 8;

	internal static int LayoutValue18() => 164;

	internal static int LayoutValue19() => 8;

	internal static int LayoutValue20() => 172;

	internal static int LayoutValue21() => 8;

	internal static int LayoutValue22() => 196;

	internal static int LayoutValue23() => 4;

	internal static int LayoutValue24() => 200;

	internal static int LayoutValue25() => 4;

	internal static int LayoutValue26() => 204;

	internal static int LayoutValue27() => 4;

	internal static int LayoutValue28() => 216;

	internal static int LayoutValue29() => 8;

	internal static int LayoutValue30() => 224;

	internal static int LayoutValue31() => 16;

	internal static int LayoutValue32() => 240;

	internal static int LayoutValue33() => 16;

	internal static int LayoutValue34() => 256;

	internal static int LayoutValue35() => 16;

	internal static int LayoutValue36() => 272;

	internal static int LayoutValue37() => 16;

	internal static int LayoutValue38() => 16;

	internal static int LayoutValue39() => 32;

	internal static int LayoutValue40() => 4;

	internal static int LayoutValue41() => 8;

	internal static int LayoutValue42() => 12;

	internal static int LayoutValue43() => 24;

	internal static int LayoutValue44() => 0;

	internal static int LayoutValue45() => 2;

	internal static int LayoutValue46() => 2;

	internal static int LayoutValue47() => 2;

	internal static int LayoutValue48() => 4;

	internal static int LayoutValue49() => 2;

	internal static int LayoutValue50() => 8;

	/// <summary>
	/// These three return byte rather than int, so callers receive byte-typed values, and
	/// arithmetic on them widens to int.
	/// </summary>
	internal static byte LayoutValue51() => 1;

	internal static byte LayoutValue52() => 4;

	internal static byte LayoutValue53() => 1;

	/// <summary>
	/// Keyed by byte arrays, so how two keys compare depends on the comparer this dictionary was
	/// built with in SasRecordReader.
	/// </summary>
	internal static IDictionary<byte[], ComparisonHelpers.LookupEntry> LookupByTable => SasRecordReader.KindByTag;

	internal static int LayoutValue54() => 2;

	internal static int LayoutValue55() => 5;

	internal static int LayoutValue56() => 6;

	internal static int LayoutValue57() => 9;

	internal static int LayoutValue58() => 10;

	internal static int LayoutValue59() => 15;

	internal static int LayoutValue60() => 8;

	internal static int LayoutValue61() => 0;

	internal static int LayoutValue62() => 2;

	internal static int LayoutValue63() => 2;

	internal static int LayoutValue64() => 2;

	internal static int LayoutValue65() => 4;

	internal static int LayoutValue66() => 2;

	internal static int LayoutValue67() => 8;

	internal static int LayoutValue68() => 8;

	internal static int LayoutValue69() => 4;

	internal static int LayoutValue70() => 14;

	internal static int LayoutValue71() => 1;

	internal static int LayoutValue72() => 22;

	internal static int LayoutValue73() => 2;

	internal static int LayoutValue74() => 24;

	internal static int LayoutValue75() => 2;

	internal static int LayoutValue76() => 26;

	internal static int LayoutValue77() => 2;

	internal static int LayoutValue78() => 28;

	internal static int LayoutValue79() => 2;

	internal static int LayoutValue80() => 30;

	internal static int LayoutValue81() => 2;

	internal static int LayoutValue82() => 32;

	internal static int LayoutValue83() => 2;

	/// <summary>
	/// An F# list is immutable, so callers cannot change the names through this property.
	/// </summary>
	internal static FSharpList<string> NameList => SasRecordReader.LookupNames;
}
