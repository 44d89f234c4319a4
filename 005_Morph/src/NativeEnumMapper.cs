/*
 * Converts between the extract API's managed Collation, Result and Type enums and the integer
 * codes exposed by TableauResultCodes. Each native-to-managed method compares its integer with the
 * TableauResultCodes values one by one and returns the first match. Each managed-to-native method
 * switches on the enum member. Collation and Type convert both ways over the same member lists (43
 * collations, 8 types), so a member added in one direction has to be added in the other for values
 * to round-trip. Unmatched input throws ArgumentOutOfRangeException, except in NativeToResult,
 * which throws a general Exception carrying any message that TableauResultCodes.GetErrorMessage
 * supplies.
 */
using System;
using Morph.DataDrivers.Tableau.ExtractApi;

using Type = Morph.DataDrivers.Tableau.ExtractApi.Type;

/// <summary>
/// Has no fields; apart from each argument, the only input is TableauResultCodes, including the
/// GetErrorMessage call made for unknown result codes.
/// </summary>
internal static class NativeEnumMapper
{
    /// <summary>
    /// Runs up to 43 equality checks in declaration order and returns on the first hit, so the cost
    /// depends on the position in the list: the code of Collation_de matches on the 7th test, and
    /// that of Collation_zh_Hant_TW only on the 43rd. If two TableauResultCodes collation values
    /// were equal, the earlier member would be returned and the later one could never be produced.
    /// </summary>
    public static Collation NativeToCollation(int collation)
    {
        // Binary is tested before every locale collation; reordering these checks changes nothing
        // while all codes are distinct, but it decides the result if any two collide.
        if (collation == TableauResultCodes.Collation_Binary)
            return Collation.Collation_Binary;
        if (collation == TableauResultCodes.Collation_ar)
            return Collation.Collation_ar;
        if (collation == TableauResultCodes.Collation_cs)
            return Collation.Collation_cs;
        if (collation == TableauResultCodes.Collation_cs_CI)
            return Collation.Collation_cs_CI;
        if (collation == TableauResultCodes.Collation_cs_CI_AI)
            return Collation.Collation_cs_CI_AI;
        if (collation == TableauResultCodes.Collation_da)
            return Collation.Collation_da;
        if (collation == TableauResultCodes.Collation_de)
            return Collation.Collation_de;
        if (collation == TableauResultCodes.Collation_el)
            return Collation.Collation_el;
        if (collation == TableauResultCodes.Collation_en_GB)
            return Collation.Collation_en_GB;
        if (collation == TableauResultCodes.Collation_en_US)
            return Collation.Collation_en_US;
        if (collation == TableauResultCodes.Collation_en_US_CI)
            return Collation.Collation_en_US_CI;
        if (collation == TableauResultCodes.Collation_es)
            return Collation.Collation_es;
        if (collation == TableauResultCodes.Collation_es_CI_AI)
            return Collation.Collation_es_CI_AI;
        if (collation == TableauResultCodes.Collation_et)
            return Collation.Collation_et;
        if (collation == TableauResultCodes.Collation_fi)
            return Collation.Collation_fi;
        if (collation == TableauResultCodes.Collation_fr_CA)
            return Collation.Collation_fr_CA;
        if (collation == TableauResultCodes.Collation_fr_FR)
            return Collation.Collation_fr_FR;
        if (collation == TableauResultCodes.Collation_fr_FR_CI_AI)
            return Collation.Collation_fr_FR_CI_AI;
        if (collation == TableauResultCodes.Collation_he)
            return Collation.Collation_he;
        if (collation == TableauResultCodes.Collation_hu)
            return Collation.Collation_hu;
        if (collation == TableauResultCodes.Collation_is)
            return Collation.Collation_is;
        if (collation == TableauResultCodes.Collation_it)
            return Collation.Collation_it;
        if (collation == TableauResultCodes.Collation_ja)
            return Collation.Collation_ja;
        if (collation == TableauResultCodes.Collation_ja_JIS)
            return Collation.Collation_ja_JIS;
        if (collation == TableauResultCodes.Collation_ko)
            return Collation.Collation_ko;
        if (collation == TableauResultCodes.Collation_lt)
            return Collation.Collation_lt;
        if (collation == TableauResultCodes.Collation_lv)
            return Collation.Collation_lv;
        if (collation == TableauResultCodes.Collation_nl_NL)
            return Collation.Collation_nl_NL;
        if (collation == TableauResultCodes.Collation_nn)
            return Collation.Collation_nn;
        if (collation == TableauResultCodes.Collation_pl)
            return Collation.Collation_pl;
        if (collation == TableauResultCodes.Collation_pt_BR)
            return Collation.Collation_pt_BR;
        if (collation == TableauResultCodes.Collation_pt_BR_CI_AI)
            return Collation.Collation_pt_BR_CI_AI;
        if (collation == TableauResultCodes.Collation_pt_PT)
            return Collation.Collation_pt_PT;
        if (collation == TableauResultCodes.Collation_root)
            return Collation.Collation_root;
        if (collation == TableauResultCodes.Collation_ru)
            return Collation.Collation_ru;
        if (collation == TableauResultCodes.Collation_sl)
            return Collation.Collation_sl;
        if (collation == TableauResultCodes.Collation_sv_FI)
            return Collation.Collation_sv_FI;
        if (collation == TableauResultCodes.Collation_sv_SE)
            return Collation.Collation_sv_SE;
        if (collation == TableauResultCodes.Collation_tr)
            return Collation.Collation_tr;
        if (collation == TableauResultCodes.Collation_uk)
            return Collation.Collation_uk;
        if (collation == TableauResultCodes.Collation_vi)
            return Collation.Collation_vi;
        if (collation == TableauResultCodes.Collation_zh_Hans_CN)
            return Collation.Collation_zh_Hans_CN;
        if (collation == TableauResultCodes.Collation_zh_Hant_TW)
            return Collation.Collation_zh_Hant_TW;
        // Reached only when the integer equals none of the 43 collation codes; no fallback
        // collation such as Binary or root is substituted.
        throw new ArgumentOutOfRangeException("Invalid collation value.");
    }

    /// <summary>
    /// Inverse of NativeToCollation over the same 43 members: for each member c,
    /// NativeToCollation(CollationToNative(c)) returns c as long as the native codes are distinct.
    /// </summary>
    public static int CollationToNative(Collation collation)
    {
        // C# enums can hold any value of their underlying type, so a Collation cast from an
        // unlisted integer is possible and falls through every case below.
        switch (collation)
        {
            case Collation.Collation_Binary:
                return TableauResultCodes.Collation_Binary;
            case Collation.Collation_ar:
                return TableauResultCodes.Collation_ar;
            case Collation.Collation_cs:
                return TableauResultCodes.Collation_cs;
            case Collation.Collation_cs_CI:
                return TableauResultCodes.Collation_cs_CI;
            case Collation.Collation_cs_CI_AI:
                return TableauResultCodes.Collation_cs_CI_AI;
            case Collation.Collation_da:
                return TableauResultCodes.Collation_da;
            case Collation.Collation_de:
                return TableauResultCodes.Collation_de;
            case Collation.Collation_el:
                return TableauResultCodes.Collation_el;
            case Collation.Collation_en_GB:
                return TableauResultCodes.Collation_en_GB;
            case Collation.Collation_en_US:
                return TableauResultCodes.Collation_en_US;
            case Collation.Collation_en_US_CI:
                return TableauResultCodes.Collation_en_US_CI;
            case Collation.Collation_es:
                return TableauResultCodes.Collation_es;
            case Collation.Collation_es_CI_AI:
                return TableauResultCodes.Collation_es_CI_AI;
            case Collation.Collation_et:
                return TableauResultCodes.Collation_et;
            case Collation.Collation_fi:
                return TableauResultCodes.Collation_fi;
            case Collation.Collation_fr_CA:
                return TableauResultCodes.Collation_fr_CA;
            case Collation.Collation_fr_FR:
                return TableauResultCodes.Collation_fr_FR;
            case Collation.Collation_fr_FR_CI_AI:
                return TableauResultCodes.Collation_fr_FR_CI_AI;
            case Collation.Collation_he:
                return TableauResultCodes.Collation_he;
            case Collation.Collation_hu:
                return TableauResultCodes.Collation_hu;
            case Collation.Collation_is:
                return TableauResultCodes.Collation_is;
            case Collation.Collation_it:
                return TableauResultCodes.Collation_it;
            case Collation.Collation_ja:
                return TableauResultCodes.Collation_ja;
            case Collation.Collation_ja_JIS:
                return TableauResultCodes.Collation_ja_JIS;
            case Collation.Collation_ko:
                return TableauResultCodes.Collation_ko;
            case Collation.Collation_lt:
                return TableauResultCodes.Collation_lt;
            case Collation.Collation_lv:
                return TableauResultCodes.Collation_lv;
            case Collation.Collation_nl_NL:
                return TableauResultCodes.Collation_nl_NL;
            case Collation.Collation_nn:
                return TableauResultCodes.Collation_nn;
            case Collation.Collation_pl:
                return TableauResultCodes.Collation_pl;
            case Collation.Collation_pt_BR:
                return TableauResultCodes.Collation_pt_BR;
            case Collation.Collation_pt_BR_CI_AI:
                return TableauResultCodes.Collation_pt_BR_CI_AI;
            case Collation.Collation_pt_PT:
                return TableauResultCodes.Collation_pt_PT;
            case Collation.Collation_root:
                return TableauResultCodes.Collation_root;
            case Collation.Collation_ru:
                return TableauResultCodes.Collation_ru;
            case Collation.Collation_sl:
                return TableauResultCodes.Collation_sl;
            case Collation.Collation_sv_FI:
                return TableauResultCodes.Collation_sv_FI;
            case Collation.Collation_sv_SE:
                return TableauResultCodes.Collation_sv_SE;
            case Collation.Collation_tr:
                return TableauResultCodes.Collation_tr;
            case Collation.Collation_uk:
                return TableauResultCodes.Collation_uk;
            case Collation.Collation_vi:
                return TableauResultCodes.Collation_vi;
            case Collation.Collation_zh_Hans_CN:
                return TableauResultCodes.Collation_zh_Hans_CN;
            case Collation.Collation_zh_Hant_TW:
                return TableauResultCodes.Collation_zh_Hant_TW;
            // Catches such unlisted values as well as any enum member that has no case here, so a
            // newly added Collation member throws until a case is written for it.
            default:
                throw new ArgumentOutOfRangeException("Invalid collation value.");
        }
    }

    /// <summary>
    /// Maps every known native code, Result_Success and the error codes alike, to a Result value
    /// without throwing; what to do with an error result is left to the caller. Only a code outside
    /// the 28 known ones throws, and the exception text then depends on what GetErrorMessage does.
    /// </summary>
    public static Result NativeToResult(int result)
    {
        // Success is the first code tested, so the most common outcome returns after a single
        // comparison.
        if (result == TableauResultCodes.Result_Success)
            return Result.Result_Success;
        if (result == TableauResultCodes.Result_OutOfMemory)
            return Result.Result_OutOfMemory;
        if (result == TableauResultCodes.Result_PermissionDenied)
            return Result.Result_PermissionDenied;
        if (result == TableauResultCodes.Result_InvalidFile)
            return Result.Result_InvalidFile;
        if (result == TableauResultCodes.Result_FileExists)
            return Result.Result_FileExists;
        if (result == TableauResultCodes.Result_TooManyFiles)
            return Result.Result_TooManyFiles;
        if (result == TableauResultCodes.Result_FileNotFound)
            return Result.Result_FileNotFound;
        if (result == TableauResultCodes.Result_DiskFull)
            return Result.Result_DiskFull;
        if (result == TableauResultCodes.Result_DirectoryNotEmpty)
            return Result.Result_DirectoryNotEmpty;
        if (result == TableauResultCodes.Result_NoSuchDatabase)
            return Result.Result_NoSuchDatabase;
        if (result == TableauResultCodes.Result_QueryError)
            return Result.Result_QueryError;
        if (result == TableauResultCodes.Result_NullArgument)
            return Result.Result_NullArgument;
        if (result == TableauResultCodes.Result_DataEngineError)
            return Result.Result_DataEngineError;
        if (result == TableauResultCodes.Result_Cancelled)
            return Result.Result_Cancelled;
        if (result == TableauResultCodes.Result_BadIndex)
            return Result.Result_BadIndex;
        if (result == TableauResultCodes.Result_ProtocolError)
            return Result.Result_ProtocolError;
        if (result == TableauResultCodes.Result_NetworkError)
            return Result.Result_NetworkError;
        if (result == TableauResultCodes.Result_InternalError)
            return Result.Result_InternalError;
        if (result == TableauResultCodes.Result_WrongType)
            return Result.Result_WrongType;
        if (result == TableauResultCodes.Result_UsageError)
            return Result.Result_UsageError;
        if (result == TableauResultCodes.Result_InvalidArgument)
            return Result.Result_InvalidArgument;
        if (result == TableauResultCodes.Result_BadHandle)
            return Result.Result_BadHandle;
        if (result == TableauResultCodes.Result_CurlError)
            return Result.Result_CurlError;
        if (result == TableauResultCodes.Result_ServerError)
            return Result.Result_ServerError;
        if (result == TableauResultCodes.Result_NotAuthenticated)
            return Result.Result_NotAuthenticated;
        if (result == TableauResultCodes.Result_BadPayload)
            return Result.Result_BadPayload;
        if (result == TableauResultCodes.Result_InitError)
            return Result.Result_InitError;
        // UnknownError is itself a recognized code and is returned like the others; only integers
        // equal to none of the 28 constants get past this check.
        if (result == TableauResultCodes.Result_UnknownError)
            return Result.Result_UnknownError;
        // Filled only by the call below; if that call throws, the catch rethrows, so errmsg is
        // read afterwards only when the call returned normally.
        var errmsg = string.Empty;
        // A failure inside GetErrorMessage becomes an exception that still names the unknown code,
        // so the caller sees the code on every path out of this method.
        try
        {
            errmsg = TableauResultCodes.GetErrorMessage();
        }
        catch (Exception ex)
        {
            // Combines the unknown code with the failure's Message text; for a code N the message
            // starts with Unknown Tableau Extract API error code 'N'.
            throw new Exception($"Unknown Tableau Extract API error code '{result}'. " +
                $"Getting error message from Tableau raised exception: {ex.Message}");
        }
        // Null and empty replies are treated alike and fall through to the message without a
        // native explanation.
        if (!string.IsNullOrEmpty(errmsg))
        {
            // A non-empty reply is appended after the code, giving one exception message that
            // holds both.
            throw new Exception($"Unknown Tableau Extract API error code '{result}'. " +
                $"Tableau said: {errmsg}");
        }
        // Last of the three outcomes: GetErrorMessage returned normally but had nothing to add.
        throw new Exception($"Unknown Tableau Extract API error code '{result}'.");
    }

    /// <summary>
    /// Type here is the extract API's column type enum brought in by the using alias at the top of
    /// the file, not System.Type; the switch covers its 8 members and mirrors NativeToType.
    /// </summary>
    public static int TypeToNative(Type type) {
        switch (type)
        {
            case Type.Type_Boolean:
                return TableauResultCodes.Type_Boolean;
            case Type.Type_CharString:
                return TableauResultCodes.Type_CharString;
            case Type.Type_Date:
                return TableauResultCodes.Type_Date;
            case Type.Type_DateTime:
                return TableauResultCodes.Type_DateTime;
            case Type.Type_Double:
                return TableauResultCodes.Type_Double;
            case Type.Type_Duration:
                return TableauResultCodes.Type_Duration;
            case Type.Type_Integer:
                return TableauResultCodes.Type_Integer;
            case Type.Type_UnicodeString:
                return TableauResultCodes.Type_UnicodeString;
            // An unlisted Type value, whether cast or newly added to the enum, throws instead of
            // mapping to some default native type.
            default:
                throw new ArgumentOutOfRangeException("Invalid value of enum type Type.");
        }
    }

    /// <summary>
    /// Checks the 8 type codes in the same order as TypeToNative lists them and returns the first
    /// match, so for distinct codes NativeToType(TypeToNative(t)) gives back t for each of the 8
    /// members.
    /// </summary>
    public static Type NativeToType(int type)
    {
        if (type == TableauResultCodes.Type_Boolean)
            return Type.Type_Boolean;
        if (type == TableauResultCodes.Type_CharString)
            return Type.Type_CharString;
        if (type == TableauResultCodes.Type_Date)
            return Type.Type_Date;
        if (type == TableauResultCodes.Type_DateTime)
            return Type.Type_DateTime;
        if (type == TableauResultCodes.Type_Double)
            return Type.Type_Double;
        if (type == TableauResultCodes.Type_Duration)
            return Type.Type_Duration;
        if (type == TableauResultCodes.Type_Integer)
            return Type.Type_Integer;
        if (type == TableauResultCodes.Type_UnicodeString)
            return Type.Type_UnicodeString;
        // Any integer outside the 8 known type codes throws; no column type is guessed.
        throw new ArgumentOutOfRangeException("Invalid Tableau type.");
    }
}
