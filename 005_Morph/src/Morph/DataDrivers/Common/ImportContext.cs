/*
 * Holds a validated count of rows already imported and forwards row-progress notifications to
 * subscribers of RowsProcessed.
 */
using System;

namespace Morph.DataDrivers.Common
{
    public class ImportContext
    {
        public readonly int RowsAlreadyImported;

        public ImportContext(int rowsAlreadyImported)
        {
            // Zero is accepted, and any negative count fails at construction.
            if (rowsAlreadyImported < 0)
            {
                throw new ArgumentException($"Argument <{nameof(rowsAlreadyImported)}> must be non-negative", nameof(rowsAlreadyImported));
            }

            RowsAlreadyImported = rowsAlreadyImported;
        }

        public event EventHandler<MultipleFilesImporter.RowsProcessedEventArgs> RowsProcessed;

        public void OnRowsProcessed(MultipleFilesImporter.RowsProcessedEventArgs eventArgs)
        {
            // With no subscribers the event is null and nothing is raised.
            RowsProcessed?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Matches the EventHandler signature, so it can be subscribed to another RowsProcessed
        /// event; the incoming sender is dropped and this context is reported as sender.
        /// </summary>
        public void OnRowsProcessed(object sender, MultipleFilesImporter.RowsProcessedEventArgs eventArgs)
        {
            RowsProcessed?.Invoke(this, eventArgs);
        }
    }
}
