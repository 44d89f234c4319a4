/*
 * Carries the dataset projection from a reset and a flag; the one-argument constructor sets the
 * flag false.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public struct ResetWithDatasetResult
{
    public IDataset DatasetProjection;
    public bool SameDataset;

    public ResetWithDatasetResult(IDataset ds, bool changed)
    {
        DatasetProjection = ds;
        SameDataset = changed;
    }

    public ResetWithDatasetResult(IDataset ds)
    {
        DatasetProjection = ds;
        SameDataset = false;
    }
}
