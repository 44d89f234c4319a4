namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Marks a connector whose paths start with a partition (a bucket, a container, a site) that has
    /// to be named before anything below it can be reached.
    /// </summary>
    public interface IRequiresPartition
    {
    }
}
