namespace Morph.Engine
{
    /// <summary>
    /// Builds the reader of a run's input container (the records or stream a server run is started
    /// with). The host supplies it; no member of it is called from this tree's code.
    /// </summary>
    public interface IRunSessionInputContainerBuilder
    {
    }
}
