/*
 * A contract for delimited-text splitting that gives a preview as a string or a Dataset.
 */
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public interface IDelimitedTextSplitDriver
    {
        string LoadPreview();
        Dataset LoadPreviewDataset();
    }
}
