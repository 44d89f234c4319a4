using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;

namespace Morph.Server.FSLogic.Services
{
    public static class JournalDbFile
    {
        /// <summary>
        /// Gets the absolute path to an SQLite DB file from the results of PRAGMA database_list.
        /// E.g.
        /// ╔═══╤══════╤═══════════════════════╗
        /// ║seq│name  │file                   ║
        /// ╠═══╪══════╪═══════════════════════╣
        /// ║0  │main  │C:\Repos\foo\bar.sqlite║
        /// ╟───┼──────┼───────────────────────╢
        /// ║1  │temp  │                       ║
        /// ╚═══╧══════╧═══════════════════════╝
        /// </summary>
        public static FSharpOption<string> getSqliteDatabaseFile(
            CancellationToken cancellationToken,
            DataReaderBase dataReader)
        {
            Dataset dataset = dataReader.RunQuery("PRAGMA database_list", cancellationToken).Dataset;
            int rowCount = dataset.Length;

            // Returns None (null stands for F# None) unless the row's name is main, compared
            // case-insensitively, and its file column holds non-blank text, like the empty file of
            // the temp row above.
            FSharpOption<string> getMainDatabaseFile(int row)
            {
                string name = dataset.RefCell(1, row).Content;
                string file = dataset.RefCell(2, row).Content;
                if (string.Equals(name, "main", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(file))
                {
                    return FSharpOption<string>.Some(file);
                }
                return null;
            }

            // Rows are scanned in order and the first match wins; an empty result set falls
            // through to None.
            for (int row = 0; row <= rowCount - 1; row++)
            {
                FSharpOption<string> result = getMainDatabaseFile(row);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
