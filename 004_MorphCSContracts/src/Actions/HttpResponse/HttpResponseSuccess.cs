/*
 * Holds the settings for a step that answers with a success response. It may carry a body taken
 * from a column, a body type with a charset, and headers. HasBody controls the column name and
 * body-type settings, and UseBodyType in turn controls the body type and charset. Headers are
 * collected, validated, read and saved in every case. Read and Save nest the same conditions, so
 * what Save writes is what Read looks for. Only Ok and Created are accepted as response codes.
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
    [HelpTopic(@"constructhttpresponse-success")]
    [ActionCapability(ActionCapability.ConstructHttpSuccess)]
    public class HttpResponseSuccess : HttpResponseBase
    {
        /// <summary>
        /// Has no initializer, so a new instance holds the enum's zero value until Read sets it;
        /// Read falls back to Ok.
        /// </summary>
        private HttpResponseCode _responseCode;
        /// <summary>
        /// A body is on by default, matching the fallback Read uses for a missing hasBody
        /// attribute.
        /// </summary>
        private bool _hasBody = true;
        private bool _useBodyType;
        private HttpResponseBodyType _bodyType;
        private string _columnName = string.Empty;

        /// <summary>
        /// The charset and headers objects are created up front, so Read and Save can call into
        /// them without a null check.
        /// </summary>
        private CharsetDefinition _charsetDefinition = new CharsetDefinition();
        private HttpHeaderCollection _headers = new HttpHeaderCollection();

        public HttpResponseSuccess(ConstructHttpResponseAction action) : base(action)
        {
        }
		
		public HttpResponseCode ResponseCode
		{
			get { return _responseCode; }
			set { _responseCode = value; }
		}
		
		public bool HasBody
		{
			get { return _hasBody; }
			set { _hasBody = value; }
		}
		
		public bool UseBodyType
		{
			get { return _useBodyType; }
			set { _useBodyType = value; }
		}
		
		public HttpResponseBodyType BodyType
		{
			get { return _bodyType; }
			set { _bodyType = value; }
		}
		
		public string ColumnName
		{
			get { return _columnName; }
			set { _columnName = value; }
		}

        public CharsetDefinition CharsetDefinition
        {
            get { return _charsetDefinition; }
            set { _charsetDefinition = value; }
        }

        public HttpHeaderCollection Headers
        {
            get { return _headers; }
            set { _headers = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            if (HasBody)
            {
                // The column name is added as it stands, not through a text object, and only when
                // a body is sent; header columns are added in either case.
                refColumnNames.Add(ColumnName);
            }
            Headers.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Parameters are gathered from the headers alone; ColumnName contributes none.
            Headers.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            if (HasBody)
            {
                // A column name is required only when there is a body to fill.
                ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, @"ColumnName", false);
            }
            Headers.ValidateProperties(res, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            return @"Construct Success Response";
        }

        public override void Read(XElement data)
        {
            ResponseCode = XmlUtil.GetXAttributeEnumValue<HttpResponseCode>(data, @"responseCode", HttpResponseCode.Ok);

            // Only Ok and Created pass; any other code throws after ResponseCode is assigned and
            // before the body settings and headers are read.
            if (!HelperUtil.IsOneOf(ResponseCode
                , HttpResponseCode.Ok, HttpResponseCode.Created))
            {
                throw new Exception(@"Invalid HTTP success response code");
            }

            HasBody = XmlUtil.GetXAttributeBoolValue(data, @"hasBody", true);
            if (HasBody)
            {
                // When HasBody is false, ColumnName, UseBodyType, BodyType and the charset keep
                // their earlier values.
                ColumnName = XmlUtil.GetXAttributeValue(data, @"columnName", true, false);
                UseBodyType = XmlUtil.GetXAttributeBoolValue(data, @"useBodyType", false);
                if (UseBodyType)
                {
                    // A missing bodyType gives Json; the charset element is read only together
                    // with a body type.
                    BodyType = XmlUtil.GetXAttributeEnumValue<HttpResponseBodyType>(data, @"bodyType", HttpResponseBodyType.Json);
                    CharsetDefinition.Read(data.Element(@"charset"));
                }
            }
            // Headers are read whatever the body flags say.
            Headers.Read(data.Element(@"headers"));
        }

        public override XElement Save(string name)
        {
            XElement res = new XElement(name);
            res.Add(
                XmlUtil.CreateAttribute(@"responseCode", ResponseCode),
                XmlUtil.CreateAttribute(@"hasBody", HasBody)
                );
            if (HasBody)
            {
                // columnName and useBodyType are written only with a body, mirroring Read.
                res.Add(
                    XmlUtil.CreateAttribute(@"columnName", ColumnName),
                    XmlUtil.CreateAttribute(@"useBodyType", UseBodyType)
                    );
                if (UseBodyType)
                {
                    // bodyType and the charset element need both HasBody and UseBodyType, the same
                    // nesting Read follows.
                    res.Add(
                        XmlUtil.CreateAttribute(@"bodyType", BodyType),
                        CharsetDefinition.Save(@"charset")
                        );
                }
            }
            res.Add(Headers.Save(@"headers"));
            return res;
        }

        public override HttpResponseBase Clone(ConstructHttpResponseAction action)
        {
            // BodyType and ColumnName are copied even when unused, while the charset and headers
            // are copied through their own Clone.
            return new HttpResponseSuccess(action)
            {
                ResponseCode = ResponseCode,
                HasBody = HasBody,
                UseBodyType = UseBodyType,
                BodyType = BodyType,
                ColumnName = ColumnName,
                CharsetDefinition = CharsetDefinition.Clone(),
                Headers = Headers.Clone(),
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            // Uses the enum's description of the chosen code, so Ok and Created read differently.
            step.Description.AddText(@"This action returns a " + EnumUtil.GetEnumDescription(ResponseCode) + @" success response.", null);
        }
    }
}
