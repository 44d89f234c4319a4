/*
 * Defines an action that sends an email through a configured data connector and may attach a file.
 * Recipients and Bcc are TypifiedText values holding literal text or a parameter reference. The
 * subject is a TypifiedExpression that can refer to columns, and the message body is a plain
 * string that may embed parameter names. AttachFile gates validation, parameter collection,
 * reading and saving of AttachmentFileName. CausesSideEffects reports true unless the action is
 * skipped.
 */
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    [Attributes.ActionCategory("Workflow", "External")]
    [Attributes.DisplayName("Send email")]
    [Attributes.MiniHelp("Send an email with attachment to one or more recipients.")]
	[Attributes.HelpTopic("sendemail")]
    public class SendEmailTransformation : ActionBase, IActionWithDataConnector
    {
        public SendEmailTransformation() : base(1,1)
        { }

        /// <summary>
        /// Both address lists start as literal text, and the subject starts as a constant
        /// expression.
        /// </summary>
        private TypifiedText _recipients = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText _bcc = new TypifiedText(TypifiedTextType.Text);
        private DataConnectorDefinition _smtpDataConnectionConfig = new DataConnectorDefinition();
        private TypifiedExpression _subject = new TypifiedExpression(TypifiedExpressionType.Constant);
        private string _message = string.Empty;
        private bool _isMessageHtml;
        private bool _attachFile;
        private TypifiedPath _attachmentFileName = new TypifiedPath();

		/// <summary>
		/// Gets or sets the required email delivery parameters.
		/// </summary>
		/// <value>The required email delivery parameters.</value>
		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return _smtpDataConnectionConfig; }
			set { _smtpDataConnectionConfig = value; }
		}

		/// <summary>
		/// Gets or sets semicolon-separated list of email addresses to send email to.
		/// </summary>
		/// <value>The email addresses to send to.</value>
		public TypifiedText Recipients
		{
			get { return _recipients; }
			set { _recipients = value; }
		}

		/// <summary>
		/// Gets or sets semicolon-separated list of blind carbon copy recipients.
		/// </summary>
		/// <value>The blind carbon copy recipients.</value>
		public TypifiedText Bcc
		{
			get { return _bcc; }
			set { _bcc = value; }
		}

		/// <summary>
		/// Gets or sets the email subject.
		/// </summary>
		/// <value>The email subject.</value>
		public TypifiedExpression Subject
		{
			get { return _subject; }
			set { _subject = value; }
		}

		/// <summary>
		/// Gets or sets the email message.
		/// </summary>
		/// <value>The email message.</value>
		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether email message is in HTML.
		/// </summary>
		/// <value>
		/// True if message is in HTML; false otherwise.
		/// </value>
		public bool IsMessageHtml
		{
			get { return _isMessageHtml; }
			set { _isMessageHtml = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to attach a file.
		/// </summary>
		/// <value>
		/// True if a file should be attached; otherwise false.
		/// </value>
		public bool AttachFile
		{
			get { return _attachFile; }
			set { _attachFile = value; }
		}

		/// <summary>
		/// Gets or sets the name of the attached file.
		/// </summary>
		/// <value>The name of the attached file.</value>
		public TypifiedPath AttachmentFileName
		{
			get { return _attachmentFileName; }
			set { _attachmentFileName = value; }
		}

        /// <summary>
        /// At least one of Recipients or Bcc must have a value, and each is still validated on its
        /// own as optional. The subject is always required. The attachment path is checked only
        /// when AttachFile is set.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			DataConnectorDefinition.ValidateProperties(res, proj.Parameters, TextConstants.DbDataConnectionProperty);
			if (!Recipients.HasValue && !Bcc.HasValue)
				res.Add("Recipient address or Bcc list is required");
			Recipients.ValidateProperties(res, "Recipients", false, proj.Parameters);
			Bcc.ValidateProperties(res, "Bcc", false, proj.Parameters);
			Subject.ValidateProperties(res, "Subject", true);
			if (AttachFile)
				AttachmentFileName.ValidateProperties(res, "Attachment file", true, proj.Parameters);
        }

		public override string Description
		{
			get 
			{
				// Returns null until properties are valid. The attachment phrase appears only when
				// AttachFile is set.
				if (!ArePropertiesValid)
					return null;
				return string.Format(
					"Send message{0} using email data connector '{1}'.", 
					AttachFile ? " with a file attachment" : string.Empty,
					DataConnectorDefinition.Description);
			}
		}
		/// <summary>
		/// Marks the action as having effects outside its data for every state except skipped.
		/// </summary>
		public override bool CausesSideEffects
		{
			get { return !IsSkipped; }
		}
        
		/// <summary>
		/// Only the subject expression can refer to columns, so it is the only member collecting
		/// column names.
		/// </summary>
		public override void CollectColumnNames()
		{
			Subject.CollectColumnNames(this.RefColumnNames);
		}

        /// <summary>
        /// The message body is scanned with Syntax.CollectParamNames, while the other members
        /// collect through their own methods. The attachment path is included only when AttachFile
        /// is set.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            Recipients.CollectParameterNames(RefParameterNames);
            Bcc.CollectParameterNames(RefParameterNames);
            Subject.CollectParameterNames(RefParameterNames);
            CollectParameterNames(Syntax.CollectParamNames(this.Message));
            if (AttachFile)
                AttachmentFileName.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DbConnectionConfig"));
            Recipients.Read(data.Element("Recipients"));
			// Bcc is read only when its element exists; otherwise it keeps the literal-text
			// default from the field initializer.
			if (data.Element("Bcc") != null)
				Bcc.Read(data.Element("Bcc"));
            Subject.Read(data.Element("Subject"));
            // The body is read from the "Message" element and defaults to empty when absent. Save
            // writes it as CDATA only when non-empty.
            this.Message = XmlUtil.GetXElementValue(data, "Message", string.Empty);
            this.IsMessageHtml = XmlUtil.GetXAttributeBoolValue(data, "IsMessageHtml", false);
            this.AttachFile = XmlUtil.GetXAttributeBoolValue(data, "AttachFile", false);
            // AttachFile must be read before this check. Save writes AttachmentFileName only when
            // AttachFile is true, so reading is gated the same way.
            if(AttachFile)
                AttachmentFileName.Read(data.Element("AttachmentFileName"));
        }

        public override XElement Save(string name)
        {
            var result = base.Save(name);
			// Bcc is always saved, even when empty; reading skips it only when the element is
			// absent.
			result.Add(
				DataConnectorDefinition.Save("DbConnectionConfig"),
				Recipients.Save("Recipients"),
				Bcc.Save("Bcc"),
				Subject.Save("Subject"));
			XmlUtil.AddCDataElementIfNotEmpty(result, "Message", this.Message);
			result.Add(new XAttribute("IsMessageHtml", this.IsMessageHtml));
            result.Add(new XAttribute("AttachFile", this.AttachFile));
			if (AttachFile)
				result.Add(AttachmentFileName.Save("AttachmentFileName"));
            return result;
        }

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			DataConnectorDefinition.GenerateDocumentation<EmailDataConnector>(
			step.Description, this.Project, "Send message with email data connector", "to");

			// Literal recipients are printed as given. Any other type is treated as a parameter
			// name and quoted with ParameterName.
			if (Recipients.Type == TypifiedTextType.Text)
				step.Description.AddText(Recipients.Value + ".");
			else
				step.Description.AddText(" addresses in the parameter "
					+ ContractsUtil.ParameterName(Recipients.Value) + ".");

			if (!string.IsNullOrEmpty(Bcc.Value))
			{
				if (Bcc.Type == TypifiedTextType.Text)
					step.Description.AddText(" Blind copy (Bcc): " + Bcc.Value + ".");
				else
					step.Description.AddText(". Blind copy (Bcc) addresses in the parameter "
						+ ContractsUtil.ParameterName(Bcc.Value)+".");
			}

			// A constant subject is printed inline. Any other type is shown as a separate
			// expression paragraph.
			if (Subject.Type == TypifiedExpressionType.Constant)
				step.Items.Add(new Paragraph("Subject: " + Subject.Value + "."));
			else
			{
				step.Items.Add(new Paragraph("Subject (calculated with the expression):"));
				step.Items.Add(new Paragraph(new ExpressionText(Subject.Value,false)));
			}

			if (!string.IsNullOrEmpty(Message))
			{
				step.Items.Add(new Paragraph("Message:"));
				step.Items.Add(new Paragraph(this.Message));
			}

			if (AttachFile)
			{
				// A literal path is added as a file name. Any other path type is described as a
				// parameter holding the file name.
				if (AttachmentFileName.Type == TypifiedPathType.Text)
				{
					var par = new Paragraph("File attachment: ");
					par.AddFileName(AttachmentFileName.Value);
					par.AddText(".");
					step.Items.Add(par);
				}
				else
					step.Items.Add(new Paragraph("Attachment file is in the parameter " +
						ContractsUtil.ParameterName(AttachmentFileName.Value) + "."));
			}
		}
    }
}
