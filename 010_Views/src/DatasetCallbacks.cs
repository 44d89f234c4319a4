/*
 * Bundles two delegate fields that callers assign and invoke; both start null.
 */
using Morph.FSContracts;
using System;

public sealed class DatasetCallbacks
{
    public Action<Dataset, Field, bool> FieldChanged;

    public Action<Dataset> DatasetChanged;

    public DatasetCallbacks()
    {
    }
}
