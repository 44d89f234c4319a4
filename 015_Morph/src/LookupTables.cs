/*
 * Holds static lookup data: the runtime type of the null stream, and a read-only dictionary from
 * underscore-joined data form keys to their display names.
 */
using Morph.DataDrivers;
using Morph.DataServices;
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Morph.CSContracts.StringCollection;

internal static class LookupTables
{
    /// <summary>
    /// Read once, when the class is initialised, from the runtime type of Stream.Null.
    /// </summary>
    internal static readonly Type StreamType = System.IO.Stream.Null.GetType();
    #region Data Forms

    /// <summary>
    /// The dictionary built by CreateDictionary is read-only, so adding or changing entries through
    /// it throws.
    /// </summary>
    internal static readonly System.Collections.Generic.IDictionary<string, string> Lookup = ExtraTopLevelOperators.CreateDictionary(
        ListModule.OfArray(new Tuple<string, string>[]
            {
                new Tuple<string, string>("Microsoft_Excel_97_2003_Format", "Microsoft Excel 97-2003 Format (96-03)"),
                new Tuple<string, string>("Microsoft_Excel_2007_Format", "Microsoft Excel 2007 Format (2007+)"),
                new Tuple<string, string>("Microsoft_SQL_Server_Database", "Microsoft SQL Server Database"),
                new Tuple<string, string>("OLEDB_SQL_Database", "OLEDB SQL Database")
            }));
    #endregion
}
