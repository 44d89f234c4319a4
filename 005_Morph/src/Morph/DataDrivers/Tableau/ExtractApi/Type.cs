/*
 * Data types with fixed numeric codes 7 and 10 through 16; no member uses 8 or 9.
 */
namespace Morph.DataDrivers.Tableau.ExtractApi;

public enum Type
{
    Type_Integer = 7,

    Type_Double = 10,

    Type_Boolean = 11,

    Type_Date = 12,

    Type_DateTime = 13,

    Type_Duration = 14,

    Type_CharString = 15,

    Type_UnicodeString = 16
}
