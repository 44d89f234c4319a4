namespace Morph.Agent
{
    /// <summary>
    /// A check call that answers with a fixed text.
    /// </summary>
    public interface ITest
    {
        string Test();
    }
}
