/*
 * Base for lookup results, holding an error and typed data for one entry.
 */
using Morph.Server.Dto.Error;

namespace Morph.Server.Dto.V1.Spaces
{
    public abstract class LookupResultItem<T>
    {
        public Error.Error Error { get; set; }
        public T Data { get; set; }
    }
}
