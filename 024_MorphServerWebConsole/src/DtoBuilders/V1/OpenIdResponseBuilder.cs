/*
 * Builds a 400 Bad Request response with an OpenID-style invalid_request error body.
 */
using Microsoft.AspNetCore.Mvc;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class OpenIdResponseBuilder
    {
        /// <summary>
        /// The anonymous object's lower-case member names become the response field names.
        /// </summary>
        public static ObjectResult OpenIdInvalidRequest(string description) 
            => new BadRequestObjectResult(new
            {
                error = "invalid_request",
                error_description = description
            });
    }
}
