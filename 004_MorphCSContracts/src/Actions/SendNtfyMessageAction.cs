/*
 * Defines an action that posts a message to an ntfy topic, with an optional title, a priority,
 * buttons, and content taken either from the first input row or from parameterized text. The data
 * connector is optional: UseConnector decides whether it is validated, has its parameters
 * collected, and is read and saved. UseTitle gates the title in the same way, and ContentType
 * gates the parameterized text, across validation, name collection, reading and saving. Parts that
 * are turned off are left out of the saved XML, but Clone still copies them. Priority and content
 * type are stored as enum attributes, with fallbacks used when they are missing.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions 
{
    [DisplayName("Send a message to ntfy")]
    [HelpTopic("sendntfymessage")]
    [MiniHelp("Send a message to a mobile phone with the ntfy app.")]
    [ActionCategory("Workflow", new[] { "App/Cloud" })]
    [ActionCapability(ActionCapability.SendMessage)]
    [UiOwner(CodeOwners.Eugene_Zaltezo)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class SendNtfyMessageAction :
        ActionBase,
        IActionWithDataConnector<NtfyDataConnector>
    {
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        private TypifiedText _topic = new TypifiedText(TypifiedTextType.Text);
        // ReadOverride falls back to this same Default value when the "priority" attribute is
        // absent.
        private NtfyMessagePriority _priority = NtfyMessagePriority.Default;
        private bool _useTitle;
        // When false, the connector definition is neither validated, read nor saved.
        private bool _useConnector;
        private TypifiedText _title = new TypifiedText(TypifiedTextType.Text);
        // ReadOverride sets this from the "content" attribute, with FirstRow when the attribute is
        // missing.
        private NtfyMessageContentType _contentType;
        // Used only when ContentType is ParameterizedText.
        private string _parameterizedText = string.Empty;
        
        public SendNtfyMessageAction()
            : base(1, 1)
        {
        }

        public DependencyKind DependencyKind => DependencyKind.Outbound;

        public DataConnectorDefinition DataConnectorDefinition
        {
            get => _dataConnectorDefinition;
            set => _dataConnectorDefinition = value;
        }
        
        #region ISetDataConnector Implementation

        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }
        #endregion

        public TypifiedText Topic
        {
            get => _topic;
            set => _topic = value;
        }

        public NtfyMessagePriority Priority
        {
            get => _priority;
            set => _priority = value;
        }

        public bool UseTitle
        {
            get => _useTitle;
            set => _useTitle = value;
        }

        public bool UseConnector
        {
            get => _useConnector;
            set => _useConnector = value;
        }

        public TypifiedText Title
        {
            get => _title;
            set => _title = value;
        }

        public NtfyMessageContentType ContentType
        {
            get => _contentType;
            set => _contentType = value;
        }

        public string ParameterizedText
        {
            get => _parameterizedText;
            set => _parameterizedText = value;
        }

        // Buttons are always read, saved and cloned, whatever the other flags are set to.
        public NtfyButtonCollection NtfyButtons { get; set; } = new NtfyButtonCollection();

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            if (UseConnector)
            {
                DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");
            }
            
            // The topic is always validated; the title is validated only when UseTitle is set.
            Topic.ValidateProperties(res, "Topic", true, Module.Parameters, FirstInput);
            if (UseTitle)
            {
                Title.ValidateProperties(res, "title", true, Module.Parameters, FirstInput);
            }
        }

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                    return null;

                return "Send a message to ntfy app on mobile phone.";
            }
        }

        public override bool CausesSideEffects => true;

        // Adds the columns referenced by the topic, and by the title when it is in use, to
        // RefColumnNames.
        public override void CollectColumnNames()
        {
            Topic.CollectColumnNames(RefColumnNames);
            if (UseTitle)
            {
                Title.CollectColumnNames(RefColumnNames);
            }
        }

        public override void CollectParameterNames()
        {
            if (UseConnector)
            {
                DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            }
            
            Topic.CollectParameterNames(RefParameterNames);
            if (UseTitle)
            {
                Title.CollectParameterNames(RefParameterNames);
            }
            if (ContentType == NtfyMessageContentType.ParameterizedText)
            {
                // Parameterized text is scanned with ParameterTextTemplate, and only in that
                // content mode.
                CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(ParameterizedText));
            }
        }

        public override void ReadOverride(XElement data)
        {
            // useConnector is read first because it decides whether the dataConnector element is
            // read at all.
            UseConnector = data.GetXAttributeBoolValue("useConnector");
            if (UseConnector)
            {
                DataConnectorDefinition.Read(data.Element("dataConnector"));
            }
            Topic.Read(data.Element("topic"));
            Priority = data.GetXAttributeEnumValue("priority", NtfyMessagePriority.Default);
            UseTitle = data.GetXAttributeBoolValue("useTitle");
            if (UseTitle)
            {
                Title.Read(data.Element("title"));
            }
            NtfyButtons.Read(data.Element("buttons"));
            // A missing "content" attribute means FirstRow, so only explicit ParameterizedText
            // loads the text element.
            ContentType = data.GetXAttributeEnumValue("content", NtfyMessageContentType.FirstRow);
            if (ContentType == NtfyMessageContentType.ParameterizedText)
            {
                ParameterizedText = data.GetXElementValue("text", string.Empty);
            }
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);

            // The topic, the flags, the enum attributes and the buttons are always written; the
            // optional elements are appended below.
            res.Add(
                Topic.Save("topic"),
                XmlUtil.CreateAttribute("priority", Priority),
                XmlUtil.CreateAttribute("useTitle", UseTitle),
                XmlUtil.CreateAttribute("useConnector", UseConnector),
                XmlUtil.CreateAttribute("content", ContentType),
                NtfyButtons.Save("buttons")
            );

            if (UseTitle)
            {
                res.Add(Title.Save("title"));
            }

            if (UseConnector)
            {
                res.Add(DataConnectorDefinition.Save("dataConnector"));
            }
            
            if (ContentType == NtfyMessageContentType.ParameterizedText)
            {
                // Empty text is not written, and on reading it falls back to an empty string.
                res.AddCDataElementIfNotEmpty("text", ParameterizedText);
            }

            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<SendNtfyMessageAction>();

            // The connector, title and text are copied even when turned off, so a clone that turns
            // a flag back on gets the earlier values.
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.Topic = Topic.Clone();
            res.Priority = Priority;
            res.UseTitle = UseTitle;
            res.Title = Title.Clone();
            res.ContentType = ContentType;
            res.ParameterizedText = ParameterizedText;
            res.NtfyButtons = NtfyButtons.Clone();
            res.UseConnector = UseConnector;

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Topic and title are written through ToString with an empty string argument.
            step.Description.AddText($@"Send a message with topic {Topic.ToString(string.Empty)}.");

            if (UseTitle)
            {
                step.Description.AddText($@"Message title set to {Title.ToString(string.Empty)}.");
            }
            
            // The priority text comes from the enum's description, lowercased.
            step.Description.AddText($@"With a {Priority.GetEnumDescription().ToLower()}.");

            // Content types other than these two add no text here.
            switch (ContentType)
            {
                case NtfyMessageContentType.FirstRow:
                    step.Description.AddText(@"Add content of the first row of input dataset to the message.");
                    break;
                case NtfyMessageContentType.ParameterizedText:
                    step.Description.AddText(@"Contentset to the parameterized text specified in action settings.");
                    // Hands the text, the appendices and the project's documentation appendix
                    // threshold to DocumentationUtil for rendering.
                    DocumentationUtil.AddParameterizedText(ParameterizedText, step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
                    break;
            }
        }
    }
}
