/*
 * Renders workflow error data as XML by extending the base Error, Code and Message skeleton with
 * an InnerError section. That section holds a WorkflowErrors list, built by FormatError, and a
 * WorkflowWarnings list, built by FormatWarning. Each item carries a Description and a Location
 * element. The finished tree is passed to Finalize to produce the response.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class WorkflowErrorResponseXmlFormatter : BaseErrorResponseXmlFormatter, IErrorFormatter
    {
        /// <summary>
        /// Produces an Error element with Description and Location children for one workflow error.
        /// </summary>
        internal static XElement FormatError(MorphError error)
        {
            var message = error.message;

            var root = new XElement(XName.Get("Error"));
            root.Add(new XElement(XName.Get("Description"), message));

            // A missing location still emits an empty Location element, so every item has the same
            // two children.
            var loc = error.location != null ? error.location.Description : "";
            root.Add(new XElement(XName.Get("Location"), loc));

            return root;
        }

        /// <summary>
        /// Mirrors FormatError for a recent warning, reading the message and location from its
        /// inner warning object.
        /// </summary>
        internal static XElement FormatWarning(RecentWarningItem item)
        {
            var root = new XElement(XName.Get("Warning"));
            var message = item.warning.Message;
            root.Add(new XElement(XName.Get("Description"), message));

            var loc = item.warning.Location != null ? item.warning.Location.Description : "";
            root.Add(new XElement(XName.Get("Location"), loc));

            return root;
        }

        public FSharpOption<RenderedErrorResponse> Format(WorkflowErrorResponseData d)
        {
            var root = GenericFormat(d);

            // Result shape: Error holds Code, Message, and then InnerError, which contains
            // WorkflowErrors with Error children and WorkflowWarnings with Warning children. Empty
            // lists still produce their container elements.
            root.Add(
                new XElement(
                    XName.Get("InnerError"),
                    new XElement(
                        XName.Get("WorkflowErrors"),
                        d.errors.Select(FormatError)
                    ),
                    new XElement(
                        XName.Get("WorkflowWarnings"),
                        d.warnings.Select(FormatWarning)
                    )
                )
            );

            return Finalize(root);
        }

        Type IErrorFormatter.SupportedType => typeof(WorkflowErrorResponseData);
    }
}
