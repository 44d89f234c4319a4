/*
 * Registers the XML formatter for configuration error data; its shared Error, Code and Message
 * layout comes from BaseErrorResponseXmlFormatter.
 */
using System;
using Morph.CSContracts.Errors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class ApiServerConfigurationErrorResponseXmlFormatter : BaseErrorResponseXmlFormatter, IErrorFormatter
    {
        Type IErrorFormatter.SupportedType => typeof(ApiServerConfigurationErrorResponseData);
    }
}
