namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Marks a model that may be carried to a client inside an encoded handle and read back from
    /// it (the web console's handle encoder serialises it).
    /// </summary>
    public interface IHandeEncodedContentModel
    {
    }
}
