/*
 * Builds a five-column dataset listing every uploaded file in the run session's upload slots, one
 * row per file. Each row holds the slot's parameter name and the file's full name, display name,
 * extension and length.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

internal static class UploadedFilesDataset
{
    internal static ColumnBuilder[] CreateUploadColumns()
    {
        string[] names = new string[]
        {
            StringLookup.LookupString(-1667737002),
            StringLookup.LookupString(-1667729271),
            StringLookup.LookupString(-1667729246),
            StringLookup.LookupString(-1667729193),
            StringLookup.LookupString(-1667729208)
        };
        ColumnBuilder[] columns = new ColumnBuilder[names.Length];
        for (int i = 0; i < columns.Length; i++)
        {
            columns[i] = new ColumnBuilder(names[i]);
        }
        return columns;
    }

    /// <summary>
    /// Column positions are fixed by CreateUploadColumns' name order; the length is stored as text,
    /// not as a number, for example 2048 becomes the string "2048".
    /// </summary>
    internal static void AddUploadedFileRow(string parameterName, UploadedFileInfo file, ColumnBuilder[] columns)
    {
        columns[0].Add(Cell.New(parameterName));
        columns[1].Add(Cell.New(file.FullName));
        columns[2].Add(Cell.New(file.DisplayName));
        columns[3].Add(Cell.New(file.Extension));
        long length = file.Length;
        columns[4].Add(Cell.New(length.ToString()));
    }

    internal static Field[] BuildUploadedFilesDataset(EvaluationContext context, UploadedFilesAction action)
    {
        UploadFilesDescriptor[] descriptors = context.RunSessionConfig.Upload.Slots;
        ColumnBuilder[] columns = CreateUploadColumns();
        // Slots with no files add no rows, so two slots holding 2 and 0 files give a two-row
        // dataset; slot order and file order are kept.
        for (int i = 0; i < descriptors.Length; i++)
        {
            UploadFilesDescriptor descriptor = descriptors[i];
            for (int j = 0; j < descriptor.fileInfos.Length; j++)
            {
                AddUploadedFileRow(descriptor.parameterName, descriptor.fileInfos[j], columns);
            }
        }
        return DatasetModule.FromColumnBuilders(columns);
    }
}
