/*
 * Holds the settings for a step that answers with an HTTP error, and moves them between XML,
 * validation, documentation and copies. The response code is limited to four error codes when
 * read. The error code and error message texts take part in column collection, parameter
 * collection, validation and saving only while IncludeErrorMessage is set. Read and Save both let
 * the includeErrorMessage attribute decide whether the errorCode and errorMessage child elements
 * are handled, so what one writes the other looks for.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions.HttpResponse
{
    [HelpTopic(@"constructhttpresponse-error")]
    [ActionCapability(ActionCapability.ConstructHttpError)]
    public class HttpResponseError : HttpResponseBase
    {
        private bool _includeErrorMessage;
        /// <summary>
        /// A new instance starts at InternalServerError, but Read falls back to Unauthorized when
        /// the attribute is missing, so a loaded step without the attribute differs from a freshly
        /// built one.
        /// </summary>
        private HttpResponseCode _responseCode = HttpResponseCode.InternalServerError;
        /// <summary>
        /// Both texts are created up front as plain text, so the getters return an object for a new
        /// instance even before Read runs.
        /// </summary>
        private TypifiedText _errorCode = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText _errorMessage = new TypifiedText(TypifiedTextType.Text);

        public HttpResponseError(ConstructHttpResponseAction action) : base(action)
        {
        }
		
		public HttpResponseCode ResponseCode
		{
			get { return _responseCode; }
			set { _responseCode = value; }
		}
		
		public bool IncludeErrorMessage
		{
			get { return _includeErrorMessage; }
            set { _includeErrorMessage = value; }
		}
		
		public TypifiedText ErrorCode
		{
			get { return _errorCode; }
			set { _errorCode = value; }
		}
		
		public TypifiedText ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // While the message is off, any columns referenced by the two texts are not reported.
            if (IncludeErrorMessage)
            {
                ErrorCode.CollectColumnNames(refColumnNames);
                ErrorMessage.CollectColumnNames(refColumnNames);
            }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            if (IncludeErrorMessage)
            {
                ErrorCode.CollectParameterNames(refParameterNames);
                ErrorMessage.CollectParameterNames(refParameterNames);
            }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both texts are checked only when the message is included, each with the flag true,
            // the parameter set and FirstInput.
            if (IncludeErrorMessage)
            {
                ErrorCode.ValidateProperties(res, @"ErrorCode", true, parameters, FirstInput);
                ErrorMessage.ValidateProperties(res, @"ErrorMessage", true, parameters, FirstInput);
            }
        }

        public override string GetDescription()
        {
            return @"Construct Error Response";
        }

        public override void Read(XElement data)
        {
            // A missing responseCode attribute falls back to Unauthorized, which then passes the
            // check below.
            ResponseCode = XmlUtil.GetXAttributeEnumValue<HttpResponseCode>(data, @"responseCode", HttpResponseCode.Unauthorized);

            // Only BadRequest, Unauthorized, Forbidden and InternalServerError are accepted; any
            // other code throws after ResponseCode has already been assigned, and the message
            // settings below are left untouched.
            if (!HelperUtil.IsOneOf(ResponseCode
                , HttpResponseCode.BadRequest, HttpResponseCode.Unauthorized, HttpResponseCode.Forbidden, HttpResponseCode.InternalServerError))
            {
                throw new Exception(@"Invalid HTTP error response code");
            }

            // When the flag is false, the errorCode and errorMessage elements are not read even if
            // present, and both texts keep their earlier values.
            IncludeErrorMessage = XmlUtil.GetXAttributeBoolValue(data, @"includeErrorMessage", false);
            if (IncludeErrorMessage)
            {
                ErrorCode.Read(data.Element(@"errorCode"));
                ErrorMessage.Read(data.Element(@"errorMessage"));
            }
        }

        public override XElement Save(string name)
        {
            // Both attributes are always written, so a saved step reads back with the same code
            // and flag.
            XElement res = new XElement(name,
                XmlUtil.CreateAttribute(@"responseCode", ResponseCode),
                XmlUtil.CreateAttribute(@"includeErrorMessage", IncludeErrorMessage));

            // The child elements are written under the same condition Read checks.
            if (IncludeErrorMessage)
            {
                res.Add(ErrorCode.Save(@"errorCode"),
                    ErrorMessage.Save(@"errorMessage"));
            }

            return res;
        }

        public override HttpResponseBase Clone(ConstructHttpResponseAction action)
        {
            // The copy is bound to the given action, not this one's, and each text is copied
            // through its own Clone.
            return new HttpResponseError(action)
            {
                ResponseCode = ResponseCode,
                IncludeErrorMessage = IncludeErrorMessage,
                ErrorCode = ErrorCode.Clone(),
                ErrorMessage = ErrorMessage.Clone()
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(@"This action returns a " + EnumUtil.GetEnumDescription(ResponseCode) + @" response with an optional error message.", null);
        }
    }
}
