/*
 * Builds the common XML skeleton that the XML error formatters start from: an Error root holding
 * Code and Message children.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Errors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public abstract partial class BaseErrorResponseXmlFormatter
    {
        public XElement GenericFormat(ApiServerErrorResponseData data)
        {
            var message = data.message;
            var code    = data.code;

            // Element order is fixed as Code then Message, and subclasses append further children
            // after them.
            var root = new XElement(XName.Get("Error"));

            root.Add(new XElement(XName.Get("Code"), code));
            root.Add(new XElement(XName.Get("Message"), message));

            return root;
        }
    }
}
