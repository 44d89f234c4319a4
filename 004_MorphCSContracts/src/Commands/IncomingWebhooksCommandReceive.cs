/*
 * Webhook command that receives up to a set number of messages and turns the chosen parts into
 * output: the request body, headers, URL parameters and metadata. The body is either written into
 * a column or saved as a file under a folder path. The folder path counts only when the body is
 * saved to a file, and only then is it validated, serialized, asked for parameters and columns,
 * and reported as a write dependency. Receiving deletes messages unless that is turned off, which
 * decides whether the command has side effects. Read and Save apply the same conditions, so the
 * conditional parts round-trip together.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using System.Collections.Generic;


namespace Morph.CSContracts.Commands
{
    [HelpTopic("incomingwebhooks-receive")]
    [ActionCapability(ActionCapability.ReceiveWebhook)]
    public class IncomingWebhooksCommandReceive : IncomingWebhooksCommandBase
    {
        /// <summary>
        /// A new command starts at 1, but Read falls back to 0 when the attribute is missing.
        /// </summary>
        private int _maxMessages = 1;
        private bool _dontDeleteMessages;
        private bool _requestBody;
        private bool _headers;
        private bool _urlParameters;
        private bool _metadata;
        private WebhookRequestBodyType _requestBodyType;
        private TypifiedPath _folderPath = new TypifiedPath(true);

        public IncomingWebhooksCommandReceive(IncomingWebhooksAction action)
            : base(action)
        {
            

        }


        public int MaxMessages
        {
            get
            {
                return _maxMessages;
            }

            set
            {
                _maxMessages = value;
            }
        }

        public bool DontDeleteMessages
        {
            get
            {
                return _dontDeleteMessages;
            }

            set
            {
                _dontDeleteMessages = value;
            }
        }

        public bool RequestBody
        {
            get
            {
                return _requestBody;
            }

            set
            {
                _requestBody = value;
            }
        }

        public bool Headers
        {
            get
            {
                return _headers;
            }

            set
            {
                _headers = value;
            }
        }

        public bool UrlParameters
        {
            get
            {
                return _urlParameters;
            }

            set
            {
                _urlParameters = value;
            }
        }

        public bool Metadata
        {
            get
            {
                return _metadata;
            }

            set
            {
                _metadata = value;
            }
        }

        public WebhookRequestBodyType RequestBodyType
        {
            get
            {
                return _requestBodyType;
            }

            set
            {
                _requestBodyType = value;
            }
        }

        public TypifiedPath FolderPath
        {
            get
            {
                return _folderPath;
            }

            set
            {
                _folderPath = value;
            }
        }


        /// <summary>
        /// Received messages are deleted by default, so the command has side effects unless
        /// deletion is turned off.
        /// </summary>
        public override bool CausesSideEffects => !DontDeleteMessages;

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            if (this.RequestBody && this.RequestBodyType == WebhookRequestBodyType.SaveToFile)
            {
                // Only checked in the save-to-file case; otherwise the folder path is ignored even
                // if it holds an invalid value.
                this.FolderPath.ValidateProperties(res, "FolderPath", false, Project, parameters, FirstInput, false);
            }
        }

        /// <summary>
        /// The body and the metadata add the columns they make. Header and URL parameter columns
        /// are named after what each message brings, so none is known here. The folder path adds
        /// its own columns only when the body is saved to a file.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            if (RequestBody)
            {
                refColumnNames.AddRange(new string[] { "RequestBody" });

                if (RequestBodyType == WebhookRequestBodyType.SaveToFile)
                {
                    FolderPath .CollectColumnNames( refColumnNames);
                }
            }
            if (Metadata)
            {
                // Example: body as a column value plus metadata gives RequestBody, MessageId,
                // PushDateTime, HttpMethod and Path, in that order.
                refColumnNames.AddRange(new string[] { "MessageId", "PushDateTime", "HttpMethod", "Path" });
            }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Parameters can come only from the folder path, so none are reported unless the body
            // is saved to a file.
            if(RequestBody && RequestBodyType == WebhookRequestBodyType.SaveToFile)
            {
                this.FolderPath.CollectParameterNames(refParameterNames);
            }
        }

        public override PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Gives an empty array unless the body is saved to a file; then it holds one write
            // dependency on the folder.
            var pis = new List<PathInfo>();

            if (RequestBody && RequestBodyType == WebhookRequestBodyType.SaveToFile)
            {
                pis.Add(PathInfo.FromTypifiedPath(FolderPath, Action.Project, parameters, FirstInput, false, DependencyKind.Write));
            }
            

            return pis.ToArray();
        }

        public override void Read(XElement data)
        {
            

            // Every flag and the count fall back to a default when their attribute is absent, so
            // older or partial XML still loads.
            this.MaxMessages = XmlUtil.GetXAttributeIntValue(data, "maxMessages", 0);
            this.DontDeleteMessages = XmlUtil.GetXAttributeBoolValue(data, "dontDeleteMessages", false);
            this.RequestBody = XmlUtil.GetXAttributeBoolValue(data, "requestBody", false);
            this.Headers = XmlUtil.GetXAttributeBoolValue(data, "headers", false);
            this.UrlParameters = XmlUtil.GetXAttributeBoolValue(data, "urlParameters", false);
            this.Metadata = XmlUtil.GetXAttributeBoolValue(data, "metadata", false);

            // When the body is off, RequestBodyType and FolderPath are not read and keep whatever
            // values the command already held.
            if (RequestBody)
            {
                 // AsColumnValue is used when the attribute is missing.
                 RequestBodyType = XmlUtil.GetXAttributeEnumValue<WebhookRequestBodyType>(data, "requestBodyType", WebhookRequestBodyType.AsColumnValue);

                if (RequestBodyType == WebhookRequestBodyType.SaveToFile)
                {
                    // The folder path is read from a child element rather than an attribute,
                    // matching the element that Save adds.
                    FolderPath.Read(data.Element("folderPath"));
                }
            }
        }

        public override XElement Save(string name)
        {
            // The count and the four flags are always written; the body type and folder path are
            // added below only under the same conditions Read checks.
            var res = new XElement(name, new object[]
			{
				XmlUtil.CreateAttribute("maxMessages", MaxMessages),
				XmlUtil.CreateAttribute("dontDeleteMessages", DontDeleteMessages),
				XmlUtil.CreateAttribute("requestBody", RequestBody),
				XmlUtil.CreateAttribute("headers", Headers),
				XmlUtil.CreateAttribute("urlParameters", UrlParameters),
				XmlUtil.CreateAttribute("metadata", Metadata)
			});

            if (RequestBody)
            {
                res.Add(XmlUtil.CreateAttribute("requestBodyType", RequestBodyType));

                if (RequestBodyType == WebhookRequestBodyType.SaveToFile)
                {
                    res.Add(FolderPath.Save("folderPath"));
                }
            }
            return res;
        }

        public override IncomingWebhooksCommandBase Clone(IncomingWebhooksAction action)
        {
            // FolderPath goes through its own Clone rather than being assigned, so the new command
            // does not hold the original's path object.
            return new IncomingWebhooksCommandReceive(action)
            {
                MaxMessages = this.MaxMessages,
                DontDeleteMessages = this.DontDeleteMessages,
                RequestBody = this.RequestBody,
                Headers = this.Headers,
                UrlParameters = this.UrlParameters,
                Metadata = this.Metadata,
                RequestBodyType = this.RequestBodyType,
                FolderPath = this.FolderPath.Clone()
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            Paragraph paragraph;

            paragraph = step.Description;
            // Example: MaxMessages 5 gives "Receives 5 Webhook messages."
            paragraph.AddText($"Receives {this.MaxMessages} Webhook messages.");

            if (this.DontDeleteMessages)
            {
                step.Description.AddText("Messages will not be deleted.");
            }
            var settings = new List<string>();

            if (RequestBody) { settings.Add("request body"); }
            if (Headers) { settings.Add("headers"); }
            if (UrlParameters) { settings.Add("URL parameters"); }
            if (Metadata) { settings.Add("metadata"); }


            // The heading and list appear only when at least one part is enabled; example: headers
            // and metadata on gives the two items "headers" and "metadata".
            if(CollectionUtil.IsListNullOrEmpty(settings) == false)
            {
                step.Items.Add(new Paragraph("The settings for the actions are:"));

                step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, settings));
            }

            

            if (RequestBody)
            {
                // Any body type other than AsColumnValue takes the file branch below.
                if(RequestBodyType == WebhookRequestBodyType.AsColumnValue)
                {
                    step.AddParagraph("The body of the received message, is written into column \"RequestBody\".");
                }
                else
                {

                    paragraph = step.AddParagraph("The body of the received message, is saved as a file at: ");
                    FolderPath.AddToDocumentation(paragraph, "input", string.Empty);

                    // Text continues in the same paragraph after the folder path description.
                    paragraph.AddText(". The body of the received message, is written into column \"RequestBody\".");
                }
            }
        }
    }
}
