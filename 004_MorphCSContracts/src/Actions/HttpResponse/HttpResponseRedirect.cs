/*
 * Holds the settings for a step that answers with an HTTP redirect: a response code and a redirect
 * URL text. The URL is always collected for columns and parameters, and it is always validated,
 * read, saved and cloned. The code is limited to four redirect codes on read. Read and Save agree
 * on the responseCode attribute and the redirectUrl child element, and Clone binds the copy to the
 * action it is given.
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
    [HelpTopic(@"constructhttpresponse-redirect")]
    [ActionCapability(ActionCapability.ConstructHttpRedirect)]
    public class HttpResponseRedirect : HttpResponseBase
    {
        /// <summary>
        /// The default matches the fallback Read uses, so new and loaded steps without a code
        /// agree.
        /// </summary>
        private HttpResponseCode _responseCode = HttpResponseCode.TemporaryRedirect;
        private TypifiedText _redirectUrl = new TypifiedText(TypifiedTextType.Text);

        public HttpResponseRedirect(ConstructHttpResponseAction action) : base(action)
        {
        }
		
		public HttpResponseCode ResponseCode
		{
			get { return _responseCode; }
			set { _responseCode = value; }
		}
		
		public TypifiedText RedirectUrl
		{
			get { return _redirectUrl; }
			set { _redirectUrl = value; }
		}

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RedirectUrl.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RedirectUrl.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The URL is validated with the flag true, against the parameter set and FirstInput.
            RedirectUrl.ValidateProperties(res, @"RedirectUrl", true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            return @"Construct Redirect Response";
        }

        public override void Read(XElement data)
        {
            ResponseCode = XmlUtil.GetXAttributeEnumValue<HttpResponseCode>(data, @"responseCode", HttpResponseCode.TemporaryRedirect);

            // Only Found, SeeOther, TemporaryRedirect and PermanentRedirect pass; any other code
            // throws before the URL is read, so RedirectUrl keeps its previous value.
            if (!HelperUtil.IsOneOf(ResponseCode
                , HttpResponseCode.Found, HttpResponseCode.SeeOther, HttpResponseCode.TemporaryRedirect, HttpResponseCode.PermanentRedirect))
            {
                throw new Exception(@"Invalid HTTP redirect response code");
            }

            // Read on every call; there is no flag that makes the URL optional.
            RedirectUrl.Read(data.Element(@"redirectUrl"));
        }

        public override XElement Save(string name)
        {
            XElement res = new XElement(name);
            res.Add(
                XmlUtil.CreateAttribute(@"responseCode", ResponseCode),
                RedirectUrl.Save(@"redirectUrl")
            );
            return res;
        }

        public override HttpResponseBase Clone(ConstructHttpResponseAction action)
        {
            // The URL text is copied through its own Clone; the code is a value and is copied
            // directly.
            return new HttpResponseRedirect(action)
            {
                ResponseCode = ResponseCode,
                RedirectUrl = RedirectUrl.Clone()
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            // The sentence uses the enum's description of the chosen code.
            step.Description.AddText(@"This action returns a " + EnumUtil.GetEnumDescription(ResponseCode) + @" response with a redirect to the specified URL.", null);
        }
    }
}
