/*
 * Wraps a native Tableau extract handle. The constructor opens it with tableauc_extract_open,
 * AddTable creates tables through the native API, and Close releases the handle. Dispose and the
 * finalizer both call Close. Every failed native call becomes a TableauException carrying the
 * mapped result code and the native library's last error message.
 */
using System;

namespace Morph.DataDrivers.Tableau.ExtractApi
{
    public class Extract : IDisposable
    {
        private IntPtr tdeExtractPtr = default(IntPtr);
        public Extract(string path)
        {
            var result = TableauResultCodes.tableauc_extract_open(out tdeExtractPtr, path);
            if (result != TableauResultCodes.TABLEAU_SUCCESS)
            {
                throw new TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.tableau_get_last_error_message());
            }
        }

        ~ Extract()
        {
            Close();
        }


        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            if (tdeExtractPtr != IntPtr.Zero)
            {
                var result = TableauResultCodes.tableauc_extract_close(tdeExtractPtr);
                // The pointer is zeroed before the result is checked, so a later Close, for
                // example from the finalizer after Dispose, finds IntPtr.Zero and does nothing.
                tdeExtractPtr = IntPtr.Zero;
                if (result != TableauResultCodes.TABLEAU_SUCCESS)
                {
                    throw new TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.tableau_get_last_error_message());
                }
            }
        }

        public Table AddTable(string name, TableDefinition tableDefinition)
        {
            IntPtr tablePtr;
            // Passes the table definition's native pointer and wraps the returned native table
            // handle in a Table.
            var result = TableauResultCodes.tableauc_extract_add_table(tdeExtractPtr, name, tableDefinition.GetTableDefinitionPtr(), out tablePtr);
            if (result != TableauResultCodes.TABLEAU_SUCCESS)
            {
                throw new TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.tableau_get_last_error_message());
            }

            return new Table(tablePtr);
        }
    }
}
