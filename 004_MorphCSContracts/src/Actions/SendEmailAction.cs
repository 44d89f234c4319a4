/*
 * Defines an action that sends an email through a referenced connector of one of the four
 * connector types named on the interface, with address fields, a subject, a body, optional HTML
 * extras and file attachments. Each address field is a typed text that may be literal text, a
 * parameter or an input column, and the subject is a constant or an expression. Validation, column
 * and parameter collection, XML reading and saving, cloning and documentation all walk these
 * fields in parallel. Settings that apply only to HTML, the dataset table and the footer, are
 * read, saved and documented only when IsMessageHtml is set. The attachment paths are also
 * reported as read dependencies.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Send email")]
    [HelpTopic("sendemail")]
    [MiniHelp("Send an email with attachment to one or more recipients.")]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    [ActionCategory("Workflow", new string[] { "External" })]
    [ActionCapability(ActionCapability.SendEmail)]
    [System(SystemAttributeMode.Exclude, new[] { KnownSystem.IMAP })]
    public class SendEmailAction :
        ActionBase,
        IActionWithDataConnector<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>,
        IActionWithPathDependencies
    {
        // Names the connector that sends the mail; SetDataConnectorReference points it at a named
        // connector, either shared or local.
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        // Address fields start as literal text; GenerateDocumentation also handles the parameter
        // and input-column types.
        private TypifiedText _recipients = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText _cc = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText _bcc = new TypifiedText(TypifiedTextType.Text);
        // The subject starts as a constant; for any other type its Value is treated as an
        // expression.
        private TypifiedExpression _subject = new TypifiedExpression(TypifiedExpressionType.Constant);
        // The body is plain text, but CollectParameterNames still scans it for parameter
        // references.
        private string _message = string.Empty;
        private bool _isMessageHtml;
        private bool _insertInputDatasetAsHtmlTable;
        private bool _useFooter;
        private string _footer = string.Empty;
        // Holds the attachment paths; an empty list is left out of the saved XML and the
        // documentation.
        private TypifiedPathCollection _attachmentFileNames = new TypifiedPathCollection();

        public SendEmailAction()
            : base(1, 1)
        {
        }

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

        #region IActionWithPathDependencies Implementation

        // The action as a whole is reported as outbound, while each attachment path from
        // CollectPathDependencies is marked as a read dependency.
        public DependencyKind DependencyKind => DependencyKind.Outbound;

        #endregion

        public TypifiedText Recipients
        {
            get => _recipients;
            set => _recipients = value;
        }

        public TypifiedText Cc
        {
            get => _cc;
            set => _cc = value;
        }

        public TypifiedText Bcc
        {
            get => _bcc;
            set => _bcc = value;
        }

        public TypifiedExpression Subject
        {
            get => _subject;
            set => _subject = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public bool IsMessageHtml
        {
            get => _isMessageHtml;
            set => _isMessageHtml = value;
        }

        public bool InsertInputDatasetAsHtmlTable
        {
            get => _insertInputDatasetAsHtmlTable;
            set => _insertInputDatasetAsHtmlTable = value;
        }

        public bool UseFooter
        {
            get => _useFooter;
            set => _useFooter = value;
        }

        public string Footer
        {
            get => _footer;
            set => _footer = value;
        }

        public TypifiedPathCollection AttachmentFileNames
        {
            get => _attachmentFileNames;
            set => _attachmentFileNames = value;
        }

        protected override void ValidatePropertiesOverride(Errors.ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");

            // At least one of the three address fields must have a value; for example, a message
            // with only Bcc set passes this check.
            if (!Recipients.HasValue && !Bcc.HasValue && !Cc.HasValue)
            {
                res.Add("Enter a recipient address of Recipients, Cc, or Bcc.");
            }

            // Each address field is then validated on its own against the module parameters and
            // the columns of the first input.
            Recipients.ValidateProperties(res, "recipients", false, Module.Parameters, FirstInput);

            Cc.ValidateProperties(res, "cc", false, Module.Parameters, FirstInput);

            Bcc.ValidateProperties(res, "bcc", false, Module.Parameters, FirstInput);

            Subject.ValidateProperties(res, "subject", false);

            // The footer is required only when it would be sent, that is, for an HTML body with
            // the footer turned on.
            if (IsMessageHtml && UseFooter)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, Footer, "footer", false);
            }

            // Attachment paths are checked against the project, the module parameters and the
            // first input.
            AttachmentFileNames.ValidateProperties(res, "Attachments", true, Project, Module.Parameters, FirstInput);
        }


        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                    return null;

                var attachments = string.Empty;

                // Example: three attachments give "Send email with 3 attachments via " followed by
                // the connector description, while none gives "Send email via ".
                if (AttachmentFileNames.Count == 1)
                {
                    attachments = "with 1 attachment ";
                }
                else if (AttachmentFileNames.Count > 1)
                {
                    attachments = $"with {AttachmentFileNames.Count} attachments ";
                }

                return $"Send email {attachments}via " + DataConnectorDefinition.Description;
            }
        }

        public override bool CausesSideEffects => true;

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Builds one PathInfo per attachment in list order; a null or empty list yields an
            // empty array.
            if (!AttachmentFileNames.IsListNullOrEmpty())
            {
                var res = new PathInfo[AttachmentFileNames.Count];

                for (int i = 0; i <= AttachmentFileNames.Count - 1; i++)
                    res[i] = PathInfo.FromTypifiedPath(AttachmentFileNames[i], Project, parameters, FirstInput, false, DependencyKind.Read);

                return res;
            }

            return [];
        }


        // Adds the column names referenced by the address, subject and attachment fields to
        // RefColumnNames.
        public override void CollectColumnNames()
        {
            Recipients.CollectColumnNames(RefColumnNames);
            Cc.CollectColumnNames(RefColumnNames);
            Bcc.CollectColumnNames(RefColumnNames);
            Subject.CollectColumnNames(RefColumnNames);

            AttachmentFileNames.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            // The connector definition may also reference parameters, so it is scanned first.
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);

            Recipients.CollectParameterNames(RefParameterNames);
            Cc.CollectParameterNames(RefParameterNames);
            Bcc.CollectParameterNames(RefParameterNames);
            Subject.CollectParameterNames(RefParameterNames);
            
            // Message and footer are plain strings, so FormulaModule extracts their parameter
            // names and the base overload records them.
            CollectParameterNames(FormulaModule.CollectParamNames(Message));
            
            // Footer parameters count only when the footer is in use, which matches the condition
            // in validation and Save.
            if (IsMessageHtml && UseFooter)
            {
                CollectParameterNames(FormulaModule.CollectParamNames(Footer));
            }

            AttachmentFileNames.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("dataConnector"));
            
            Recipients.Read(data.Element("recipients"));
            // cc and bcc are read only when present, so older XML without them keeps the empty
            // text fields; recipients and subject are always read.
            if (data.Element("cc") != null)
                Cc.Read(data.Element("cc"));
            if (data.Element("bcc") != null)
                Bcc.Read(data.Element("bcc"));

            Subject.Read(data.Element("subject"));

            // The body falls back to an empty string when the element is missing, matching Save,
            // which omits an empty body.
            Message = data.GetXElementValue("body", string.Empty);

            // When isHtml is false, the HTML-only fields below are not read and keep their current
            // values.
            IsMessageHtml = data.GetXAttributeBoolValue("isHtml");

            if (IsMessageHtml)
            {
                InsertInputDatasetAsHtmlTable = data.GetXAttributeBoolValue("insertDataAsTable");

                UseFooter = data.GetXAttributeBoolValue("useFooter");

                if (UseFooter)
                {
                    Footer = data.GetXElementValue("footer", string.Empty);
                }
            }

            // Save omits the attachments element when the list is empty, hence this presence
            // check.
            if (data.Element("attachments") != null)
            {
                AttachmentFileNames.Read(data.Element("attachments"));
            }
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);

            // All five typed fields are always written, even when Cc or Bcc is empty.
            res.Add(DataConnectorDefinition.Save("dataConnector"), Recipients.Save("recipients"),
                Cc.Save("cc"), Bcc.Save("bcc"), Subject.Save("subject"));

            res.AddCDataElementIfNotEmpty("body", Message);

            // isHtml is always written because ReadOverride reads the other HTML attributes only
            // when it is true.
            res.Add(XmlUtil.CreateAttribute("isHtml", IsMessageHtml));

            if (IsMessageHtml)
            {
                res.Add(XmlUtil.CreateAttribute("insertDataAsTable", InsertInputDatasetAsHtmlTable),
                    XmlUtil.CreateAttribute("useFooter", UseFooter));

                if (UseFooter)
                {
                    // The footer is saved as CDATA and is skipped when empty.
                    res.AddCDataElementIfNotEmpty("footer", Footer);
                }
            }

            if (!AttachmentFileNames.IsListNullOrEmpty())
            {
                res.Add(AttachmentFileNames.Save("attachments"));
            }

            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<SendEmailAction>();

            // Typed fields and the connector are cloned, while strings and bools are copied
            // directly.
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();

            res.Recipients = Recipients.Clone();
            res.Cc = Cc.Clone();
            res.Bcc = Bcc.Clone();
            res.Subject = Subject.Clone();

            res.Message = Message;

            res.IsMessageHtml = IsMessageHtml;
            res.InsertInputDatasetAsHtmlTable = InsertInputDatasetAsHtmlTable;
            res.UseFooter = UseFooter;
            res.Footer = Footer;

            res.AttachmentFileNames = AttachmentFileNames.Clone();

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Describes the connector in the step text, passing a label and a message for the
            // connector-type check.
            DataConnectorDefinition.GenerateDocumentation<EmailDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, "File access and email connectors: ", "TransferType is not Email.");

            // Each address field is described by its type: literal text is shown as is, and a
            // parameter or input column is shown by name.
            if (Recipients.HasValue)
            {
                if (Recipients.Type == TypifiedTextType.Text)
                {
                    step.Description.AddText($"Email will be sent to: {Recipients.Value}.");
                }
                else if (Recipients.Type == TypifiedTextType.Parameter)
                {
                    step.Description.AddText($"Recipients are defined in: {ContractsUtil.ParameterName(Recipients.Value)}.");
                }
                else
                {
                    step.Description.AddText($"Recipients are defined in input column: {ContractsUtil.ColumnName(Recipients.Value)}.");
                }
            }

            if (Cc.HasValue)
            {
                if (Cc.Type == TypifiedTextType.Text)
                {
                    step.Description.AddText($"Carbon copies will be added to: {Cc.Value}.");
                }
                else if (Cc.Type == TypifiedTextType.Parameter)
                {
                    step.Description.AddText($"Carbon copies will be added to as defined in: {ContractsUtil.ParameterName(Cc.Value)}.");
                }
                else
                {
                    step.Description.AddText($"Carbon copies will be added to as defined in: {ContractsUtil.ColumnName(Cc.Value)}.");
                }
            }

            if (Bcc.HasValue)
            {
                if (Bcc.Type == TypifiedTextType.Text)
                {
                    step.Description.AddText($"Blind carbon copies will be added to: {Bcc.Value}.");
                }
                else if (Bcc.Type == TypifiedTextType.Parameter)
                {
                    step.Description.AddText($"Blind carbon copies will be added to as defined in: {ContractsUtil.ParameterName(Bcc.Value)}.");
                }
                else
                {
                    step.Description.AddText($"Blind carbon copies will be added to as defined in: {ContractsUtil.ColumnName(Bcc.Value)}.");
                }
            }

            // A constant subject is inlined, while an expression is shown in a separate paragraph
            // as expression text.
            if (Subject.Type == TypifiedExpressionType.Constant)
            {
                step.Items.Add(new Paragraph($"Subject of the email message is: {Subject.Value}."));
            }
            else
            {
                step.Items.Add(new Paragraph($"Subject of the email message will be calculated from expression:"));

                step.Items.Add(new Paragraph(new ExpressionText(Subject.Value, false)));
            }

            if (!string.IsNullOrEmpty(Message))
            {
                step.Items.Add(new Paragraph("Message body:"));

                step.Items.Add(new Paragraph(Message));
            }

            // HTML extras are documented only for HTML mail, and the footer only when its text is
            // non-empty.
            if (IsMessageHtml)
            {
                if (InsertInputDatasetAsHtmlTable)
                {
                    step.Items.Add(new Paragraph("Input dataset will be added as an HTML table at the end of the message."));
                }

                if (UseFooter && !string.IsNullOrEmpty(Footer))
                {
                    step.Items.Add(new Paragraph("Footer text will be added at the end of the message:"));

                    step.Items.Add(new Paragraph(Footer));
                }
            }

            // Attachments are listed as an unordered list of their string forms.
            if (!AttachmentFileNames.IsListNullOrEmpty())
            {
                step.AddParagraph("The following files will be attached:");

                step.Items.Add(new List(ListType.Unordered, AttachmentFileNames.ToStrings()));
            }
        }
    }
}
