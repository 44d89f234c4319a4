using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IIncomingHttpRequestDecomposer
    {
        /// <summary>
        /// Splits an incoming request into the parts the routed endpoint needs.
        /// </summary>
        DecomposedHttpRequest Decompose(InitiatorContext initiatorContext, ApiServerRoutedEndpoint apiServerRoutedEndpoint, IAdaptedHttpRequest httpRequest);

        /// <summary>
        /// Here we build input data record set for plain JSON request string or plain good old query string
        /// </summary>
        /// <param name="adaptedHttpRequest"></param>
        /// <returns></returns>
        RunSessionInputDataRecordsSet BuildPlainRequestDataRecord(InitiatorContext initiatorContext, IAdaptedHttpRequest adaptedHttpRequest);
    }
}
