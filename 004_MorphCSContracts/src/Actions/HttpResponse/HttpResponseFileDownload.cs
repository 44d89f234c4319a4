/*
 * Holds the settings for a step that sends a file from the server as a download, and moves them
 * between XML, validation, documentation and copies. The server file path is always collected,
 * validated, read and saved. The download name and content type take part only when their Use
 * flags are set. In the XML, the flags and the browser option are attributes and the path and
 * download name are child elements. contentType is an attribute that is written only when
 * UseContentType is true. DeleteAfterDownload and WebBrowserOption are stored, saved and copied
 * but not validated.
 */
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
    [HelpTopic(@"constructhttpresponse-filedownload")]
    [ActionCapability(ActionCapability.ConstructHttpFileDownload)]
    public class HttpResponseFileDownload : HttpResponseBase
    {
        private TypifiedText _serverFilePath = new TypifiedText(TypifiedTextType.Text);
        private bool _useDownloadName;
        private TypifiedText _downloadName = new TypifiedText(TypifiedTextType.Text);
        private bool _deleteAfterDownload;
        private bool _useContentType;
        /// <summary>
        /// Starts as an empty string, so an unset content type is not null.
        /// </summary>
        private string _contentType = string.Empty;

        /// <summary>
        /// Holds the enum's zero value until Read sets it; Read falls back to Save when the
        /// attribute is missing.
        /// </summary>
        private HttpResponseFileDownloadWebBrowserOption _webBrowserOption;


        public HttpResponseFileDownload(ConstructHttpResponseAction action) : base(action)
        {
        }
		
		public TypifiedText ServerFilePath
		{
			get { return _serverFilePath; }
			set { _serverFilePath = value; }
		}
		
		public bool UseDownloadName
		{
			get { return _useDownloadName; }
			set { _useDownloadName = value; }
		}
		
		public TypifiedText DownloadName
		{
			get { return _downloadName; }
			set { _downloadName = value; }
		}
		
		public bool DeleteAfterDownload
		{
			get { return _deleteAfterDownload; }
			set { _deleteAfterDownload = value; }
		}
		
		public bool UseContentType
		{
			get { return _useContentType; }
			set { _useContentType = value; }
		}
		
		public string ContentType
		{
			get { return _contentType; }
			set { _contentType = value; }
		}

        public HttpResponseFileDownloadWebBrowserOption WebBrowserOption
        {
            get { return _webBrowserOption; }
            set { _webBrowserOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The path is always reported, but the download name only when it is used, so columns
            // named in an unused name don't count.
            ServerFilePath.CollectColumnNames(refColumnNames);
            if (UseDownloadName)
            {
                DownloadName.CollectColumnNames(refColumnNames);
            }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            ServerFilePath.CollectParameterNames(refParameterNames);
            if (UseDownloadName)
            {
                DownloadName.CollectParameterNames(refParameterNames);
            }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path is validated in every case, with the flag true, the parameter set and
            // FirstInput.
            ServerFilePath.ValidateProperties(res, @"ServerFilePath", true, parameters, FirstInput);
            if (UseDownloadName)
            {
                DownloadName.ValidateProperties(res, @"DownloadName", true, parameters, FirstInput);
            }

            // ContentType is a plain string rather than a text, so only the required-string check
            // applies, and only when the flag is set.
            if (UseContentType)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ContentType, @"ContentType", false);
            }
        }

        public override string GetDescription()
        {
            return @"Construct File Download Response";
        }

        public override void Read(XElement data)
        {
            // Unlike the optional parts, the serverFilePath element is read on every call.
            ServerFilePath.Read(data.Element(@"serverFilePath"));
            UseDownloadName = XmlUtil.GetXAttributeBoolValue(data, @"useDownloadName", false);
            if (UseDownloadName)
            {
                // Skipped when UseDownloadName is false, so DownloadName keeps whatever it held
                // before.
                DownloadName.Read(data.Element(@"downloadName"));
            }
            DeleteAfterDownload = XmlUtil.GetXAttributeBoolValue(data, @"deleteAfterDownload", false);
            UseContentType = XmlUtil.GetXAttributeBoolValue(data, @"useContentType", false);
            if (UseContentType)
            {
                // Read only when the flag is set; otherwise ContentType keeps its previous value.
                ContentType = XmlUtil.GetXAttributeValue(data, @"contentType", true, false);
            }

            // A missing webBrowserOption attribute gives Save.
            WebBrowserOption = XmlUtil.GetXAttributeEnumValue<HttpResponseFileDownloadWebBrowserOption>(data, @"webBrowserOption", HttpResponseFileDownloadWebBrowserOption.Save);
        }

        public override XElement Save(string name)
        {
            XElement res = new XElement(name);
            // The attributes that are always present and the path element are added together; the
            // optional parts follow under the same flags Read checks.
            res.Add(
                ServerFilePath.Save(@"serverFilePath"),
                XmlUtil.CreateAttribute(@"useDownloadName", UseDownloadName),
                XmlUtil.CreateAttribute(@"deleteAfterDownload", DeleteAfterDownload),
                XmlUtil.CreateAttribute(@"useContentType", UseContentType),
                XmlUtil.CreateAttribute(@"webBrowserOption", WebBrowserOption)
            );
            if (UseDownloadName)
            {
                res.Add(DownloadName.Save(@"downloadName"));
            }
            if (UseContentType)
            {
                // Adding an attribute after the child elements still places it on the element,
                // because XML attributes have no order relative to children.
                res.Add(XmlUtil.CreateAttribute(@"contentType", ContentType));
            }
            return res;
        }

        public override HttpResponseBase Clone(ConstructHttpResponseAction action)
        {
            // DownloadName is cloned even when it is unused, so turning UseDownloadName on in the
            // copy keeps the name.
            return new HttpResponseFileDownload(action)
            {
                ServerFilePath = ServerFilePath.Clone(),
                UseDownloadName = UseDownloadName,
                DownloadName = DownloadName.Clone(),
                DeleteAfterDownload = DeleteAfterDownload,
                UseContentType = UseContentType,
                ContentType = ContentType,
                WebBrowserOption = WebBrowserOption
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            // Repeats the fixed description and gives no file details.
            step.Description.AddText(GetDescription(), null);
        }
    }
}
