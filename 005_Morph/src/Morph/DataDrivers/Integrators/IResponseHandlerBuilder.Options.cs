using System.Collections.Generic;

namespace Morph.DataDrivers.Integrators
{
    public partial interface IResponseHandlerBuilder
    {
        /// <summary>
        /// Adds the given query parameters to the request address (rendered as <see cref="QueryOptions"/>
        /// renders them); an empty dictionary leaves the address as it is.
        /// </summary>
        IResponseHandlerBuilder Options(Dictionary<string, object> options);
    }
}
