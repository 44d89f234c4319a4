using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// A stream that wraps another one; the input data storage links the stream it wraps.
    /// </summary>
    public interface IHaveNestedStream
    {
        Stream NestedStream { get; }
    }
}
