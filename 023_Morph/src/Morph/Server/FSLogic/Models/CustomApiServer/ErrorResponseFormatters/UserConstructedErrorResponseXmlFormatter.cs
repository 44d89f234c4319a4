/*
 * Registers the XML formatter for user-constructed error data, reusing the Error, Code and Message
 * layout from BaseErrorResponseXmlFormatter.
 */
using System;
using Morph.CSContracts.Errors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class UserConstructedErrorResponseXmlFormatter : BaseErrorResponseXmlFormatter, IErrorFormatter
    {
        Type IErrorFormatter.SupportedType => typeof(UserConstructedErrorResponseData);
    }
}
