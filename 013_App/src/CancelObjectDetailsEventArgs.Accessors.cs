/// <summary>
/// The accessors of the two paths the constructor sets.
/// </summary>
public sealed partial class CancelObjectDetailsEventArgs
{
    public string GetPath() => path;

    public void SetPath(string value) => path = value;

    public string GetDatasetXmlPath() => datasetxmlpath;

    public void SetDatasetXmlPath(string value) => datasetxmlpath = value;
}
