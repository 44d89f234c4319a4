/*
 * Chooses and runs the formatter for an error response, based on the runtime type of the error
 * data and the requested output format. The constructor fills a two-level lookup, first by format
 * and then by supported data type. Format first filters out configuration or workflow errors that
 * the options exclude, then resolves a formatter and delegates to it. A missing format or type
 * makes resolution throw instead of returning an empty result.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public class ErrorResponseRenderer : IErrorResponseRenderer
    {
        /// <summary>
        /// Outer key is the output format, and the inner key is the exact data type that each
        /// formatter reports through SupportedType.
        /// </summary>
        internal IDictionary<ErrorResponseFormat, IDictionary<Type, IErrorFormatter>> formatters;

        /// <summary>
        /// One formatter per kind of error data and format, keyed by the type each supports.
        /// </summary>
        public ErrorResponseRenderer()
        {
            // Indexer assignment means two formatters with the same SupportedType do not throw:
            // the later argument replaces the earlier one.
            IDictionary<Type, IErrorFormatter> ByType(params IErrorFormatter[] items)
            {
                var dict = new Dictionary<Type, IErrorFormatter>();
                foreach (var item in items)
                {
                    dict[item.SupportedType] = item;
                }

                return dict;
            }

            formatters = new Dictionary<ErrorResponseFormat, IDictionary<Type, IErrorFormatter>>
            {
                [ErrorResponseFormat.Json] = ByType(
                    new ApiServerConfigurationErrorResponseJsonFormatter(),
                    new ApiServerExecutionErrorResponseJsonFormatter(),
                    new UserConstructedErrorResponseJsonFormatter()),
                [ErrorResponseFormat.XML] = ByType(
                    new ApiServerConfigurationErrorResponseXmlFormatter(),
                    new ApiServerExecutionErrorResponseXmlFormatter(),
                    new UserConstructedErrorResponseXmlFormatter(),
                    new WorkflowErrorResponseXmlFormatter()),
            };
        }

        // Returns a formatter for a particular kind of type + a format (json/xml)
        //   If not found, throws error
        public IErrorFormatter ResolveFormatter(Type t, ErrorResponseFormat format)
        {
            // Both lookups throw a plain Exception rather than returning None, so an unregistered
            // combination surfaces as a failure, not as an empty response.
            if (!formatters.TryGetValue(format, out var forFormat))
                throw new Exception($"Unable to find formatter for {(format.IsXML ? "XML" : "Json")}");

            if (!forFormat.TryGetValue(t, out var formatter))
                throw new Exception($"Unable to find formatter for {t.Name}");

            return formatter;
        }

        public FSharpOption<RenderedErrorResponse> Format(ApiServerErrorResponseData data, CustomApiErrorHandlingOptions options)
        {
            // If data implements both interfaces, the configuration case matches first. Data
            // implementing neither skips filtering and is always formatted.
            switch (data)
            {
                case IConfigurationError _:
                    if (!options.includeConfigurationErrors)
                        return null;
                    break;

                case IWorkflowError _:
                    if (!options.includeWorkflowErrors)
                        return null;
                    break;
            }

            // The lookup uses the exact runtime type, so a subclass of a registered data type is
            // not matched and throws.
            var formatter = ResolveFormatter(data.GetType(), options.format);
            return formatter.Format(data);
        }

        FSharpOption<RenderedErrorResponse> IErrorResponseRenderer.Render(ApiServerErrorResponseData data, CustomApiErrorHandlingOptions options)
        {
            return Format(data, options);
        }
    }
}
