using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks.Exceptions
{
    /// <summary>
    /// The gateway refused the data of a web space or web task: its message and every validation error (the
    /// web automation controllers report the first message of the first error against the field it names).
    /// </summary>
    public class GatewayDataValidationException : Exception
    {
        public GatewayDataValidationException(FSharpOption<WebSpaceId> webSpaceId, string message, GatewaySyncValidationErrorBase[] errors)
            : base(message)
        {
            WebSpaceId = webSpaceId;
            Errors = errors ?? Array.Empty<GatewaySyncValidationErrorBase>();
        }

        /// <summary>The web space the refused data belongs to; None where there is none yet.</summary>
        public FSharpOption<WebSpaceId> WebSpaceId { get; }

        public GatewaySyncValidationErrorBase[] Errors { get; }
    }

    /// <summary>
    /// A domain given for the permitted (allow or block) list of a web space is not a domain the list takes; the
    /// controllers report its message against the domain field.
    /// </summary>
    public class WebSpacePermittedDomainException : Exception
    {
        public WebSpacePermittedDomainException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A web task of that name already stands in the web space; the controllers report its message against the
    /// name field.
    /// </summary>
    public class WebTaskWithTheSameNameAlreadyExistsException : Exception
    {
        public WebTaskWithTheSameNameAlreadyExistsException(string message)
            : base(message)
        {
        }
    }
}
