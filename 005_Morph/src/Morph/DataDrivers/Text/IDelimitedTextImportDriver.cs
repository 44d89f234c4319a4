/*
 * A contract for delimited-text import: column names, plus a preview as a string or a Dataset.
 */
using System.Collections.Generic;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public interface IDelimitedTextImportDriver
    {
        List<string> GetColumnNames();
        string LoadPreview();
        Dataset LoadPreviewDataset();
    }
}
