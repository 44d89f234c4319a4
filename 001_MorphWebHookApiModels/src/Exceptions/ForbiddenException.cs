/*
 * A 403 exception that passes its message straight to the base.
 */
using System.Net;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class ForbiddenException : HttpApiException
    {
        public ForbiddenException(string message) : base(HttpStatusCode.Forbidden, message) { }
    }
}
