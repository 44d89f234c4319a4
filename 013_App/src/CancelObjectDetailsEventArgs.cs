/*
 * Cancelable event arguments for one object that also carry the object's path and a dataset xml
 * path, both stored by the constructor.
 */
using Morph.CSContracts;

public sealed partial class CancelObjectDetailsEventArgs : CancelObjectEventArgs
{
    #region private variables

    private string path = string.Empty;
    private string datasetxmlpath = string.Empty;

    #endregion

    public CancelObjectDetailsEventArgs(object item, string itemPath, string xmlPath)
        : base(item)
    {
        SetPath(itemPath);
        SetDatasetXmlPath(xmlPath);
    }
}
