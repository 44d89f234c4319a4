/*
 * A 404 exception that, when given no message, uses the status name "NotFound" as its text.
 */
using System.Net;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class NotFoundException : HttpApiException
    {
        public NotFoundException()
            : base(HttpStatusCode.NotFound, HttpStatusCode.NotFound.ToString())
        {
        }

        public NotFoundException(string message)
            : base (HttpStatusCode.NotFound, message)
        {
        }
    }
}
