/*
 * Read view of the dataset that LockModelForReading passes to its callback: size, cells, column
 * names, metadata, name checks, Field export.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.EditableDataset
{
    public interface IEditableDatasetModelView
    {
        int Length { get; }

        int Width { get; }

        Cell GetCell(int c, int r);

        string[] GetColumnNames();

        MetaColumn[] GetColumnMetadata();

        bool IsColumnNameValidAndUnused(string columnName);

        Field[] ToFields(CancellationToken token);
    }
}
