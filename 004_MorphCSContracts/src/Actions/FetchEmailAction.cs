/*
 * Describes a workflow step that fetches email through one of the three connector types named in
 * its interface and turns messages or attachments into a results table. Most settings come in
 * pairs: a flag or mode decides whether a dependent typified value is active. The same gate is
 * applied in validation, column and parameter collection, XML reading, XML saving and
 * documentation, so an inactive value is never checked, collected, read or written. FetchMode
 * picks between a message count and an age in hours, and the attachments mode decides whether a
 * target folder is needed. Clone deep-copies every value, including inactive ones.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Fetch email")]
    [HelpTopic("fetchemail")]
    [UnavailableInFreeVersion]
    [MiniHelp("Retrieve emails and generate a table with email attributes (sender, subject, etc.). Save attachments.")]
    [ActionCategory("Workflow", "External")]
    [ActionCapability(ActionCapability.ReceiveEmail)]
    [System(SystemAttributeMode.Exclude, KnownSystem.SMTP, KnownSystem.Outlook)]
    [LogicOwner(CodeOwners.Caltavel_Wellazo)]
    public class FetchEmailAction : ActionBase, IActionWithDataConnector<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>
    {
        /// <summary>
        /// Connector reference; it is validated and cloned unconditionally, adds its parameter
        /// names, and is saved and read as the "collection" child element.
        /// </summary>
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private bool fetchFromInbox = true;
        /// <summary>
        /// Mailbox folder, used only when fetchFromInbox is false; otherwise validation,
        /// collection, reading and saving all skip it.
        /// </summary>
        private TypifiedText folderName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Sender filter flag; when false, senderContainsText is skipped by validation, collection,
        /// reading, saving and documentation.
        /// </summary>
        private bool preFilterBySender = false;
        private TypifiedText senderContainsText = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Subject counterpart of the sender flag, gating subjectContainsText the same way.
        /// </summary>
        private bool preFilterBySubject = false;
        private TypifiedText subjectContainsText = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Selects which of lastMessages and lastHours is active; the other keeps its value in
        /// memory but is not validated or saved.
        /// </summary>
        private FetchEmailMode fetchMode = FetchEmailMode.LastMessages;
        /// <summary>
        /// Default count of 100 messages, used only in LastMessages mode.
        /// </summary>
        private TypifiedNumber lastMessages = new TypifiedNumber(100);
        /// <summary>
        /// Default age of 24 hours, used whenever fetchMode is not LastMessages.
        /// </summary>
        private TypifiedNumber lastHours = new TypifiedNumber(24);
        private bool fetchUnreadOnly = false;
        /// <summary>
        /// Any value other than DoNotFetch makes attachmentsFolderPath required and makes
        /// CausesSideEffects true.
        /// </summary>
        private FetchEmailAttachmentsMode attachmentsMode = FetchEmailAttachmentsMode.DoNotFetch;
        private TypifiedPath attachmentsFolderPath = new TypifiedPath(true);
        /// <summary>
        /// When false, the documentation notes that images smaller than 10 KB are excluded from
        /// saved attachments.
        /// </summary>
        private bool enableImagesInAttachments = false;
        /// <summary>
        /// When true, the documented results table gains a message ID column.
        /// </summary>
        private bool fetchMessageId = false;
        /// <summary>
        /// MarkRead or DeleteOnServer changes messages on the server, and any value other than
        /// DoNothing makes CausesSideEffects true.
        /// </summary>
        private AfterFetchEmailOption afterFetchOption = AfterFetchEmailOption.DoNothing;

        public FetchEmailAction() : base(1, 1)
        {
        }


        /// <exclude/>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return this.dataConnectorDefinition; }
            set { this.dataConnectorDefinition = value; }
        }


        /// <exclude/>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            // Delegates to the current definition, so a later replacement of
            // DataConnectorDefinition drops a reference set here.
            DataConnectorDefinition.SetReference(name, isShared);
        }


        
        /// <exclude/>
        public DependencyKind DependencyKind { get { return DependencyKind.Inbound; } }

        /// <exclude/>
        public bool FetchFromInbox
        {
            get { return this.fetchFromInbox; }
            set { this.fetchFromInbox = value; }
        }
        /// <exclude/>
        public TypifiedText FolderName
        {
            get { return this.folderName; }
            set { this.folderName = value; }
        }
        /// <exclude/>
        public bool PreFilterBySender
        {
            get { return this.preFilterBySender; }
            set { this.preFilterBySender = value; }
        }
        /// <exclude/>
        public TypifiedText SenderContainsText
        {
            get { return this.senderContainsText; }
            set { this.senderContainsText = value; }
        }
        /// <exclude/>
        public bool PreFilterBySubject
        {
            get { return this.preFilterBySubject; }
            set { this.preFilterBySubject = value; }
        }
        /// <exclude/>
        public TypifiedText SubjectContainsText
        {
            get { return this.subjectContainsText; }
            set { this.subjectContainsText = value; }
        }
        /// <exclude/>
        public FetchEmailMode FetchMode
        {
            get { return this.fetchMode; }
            set { this.fetchMode = value; }
        }
        /// <exclude/>
        public TypifiedNumber LastMessages
        {
            get { return this.lastMessages; }
            set { this.lastMessages = value; }
        }
        /// <exclude/>
        public TypifiedNumber LastHours
        {
            get { return this.lastHours; }
            set { this.lastHours = value; }
        }
        /// <exclude/>
        public bool FetchUnreadOnly
        {
            get { return this.fetchUnreadOnly; }
            set { this.fetchUnreadOnly = value; }
        }
        /// <exclude/>
        public FetchEmailAttachmentsMode AttachmentsMode
        {
            get { return this.attachmentsMode; }
            set { this.attachmentsMode = value; }
        }
        /// <exclude/>
        public TypifiedPath AttachmentsFolderPath
        {
            get { return this.attachmentsFolderPath; }
            set { this.attachmentsFolderPath = value; }
        }
        /// <exclude/>
        public bool EnableImagesInAttachments
        {
            get { return this.enableImagesInAttachments; }
            set { this.enableImagesInAttachments = value; }
        }

        /// <exclude/>
        public bool FetchMessageId
        {
            get {
                return this.fetchMessageId;
            }

            set {
                this.fetchMessageId = value;
            }
        }

        /// <exclude/>
        public AfterFetchEmailOption AfterFetchOption
        {
            get
            {
                return this.afterFetchOption;
            }

            set
            {
                this.afterFetchOption = value;
            }
        }

        /// <exclude/>
#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
        protected override void ValidatePropertiesOverride(ErrorCollection res)
#pragma warning restore S3776 // Cognitive Complexity of methods should not be too high
        {
            // Passed as the minimum argument to both number validations, so the message count and
            // the hour count share the same bound.
            int absoluteMinValue = 1;
            
            // The connector is checked unconditionally; each check below runs only when its flag
            // or mode enables the value, so a disabled filter with empty text gives no error.
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");
            if (!FetchFromInbox)
                FolderName.ValidateProperties(res, "Empty folder in the mailbox property.", true, Module.Parameters, FirstInput);
            if (PreFilterBySender)
                SenderContainsText.ValidateProperties(res, "Empty field 'Sender contains'", true, Module.Parameters, FirstInput);
            if (PreFilterBySubject)
                SubjectContainsText.ValidateProperties(res, "Empty field 'Subject contains'", true, Module.Parameters, FirstInput);
            // Exactly one number is validated: the count in LastMessages mode, the hours in any
            // other mode.
            if (FetchMode == FetchEmailMode.LastMessages)
                LastMessages.ValidateProperties(res, "Empty field with maximum number of messages to fetch.", true, Module.Parameters, FirstInput, absoluteMinValue);
            else
                LastHours.ValidateProperties(res, "Empty field with maximum message age in hours.", true, Module.Parameters, FirstInput, absoluteMinValue);
            // Unlike the text and number checks, the path check also receives Project.
            if (AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
                AttachmentsFolderPath.ValidateProperties(res, "Empty folder path for attachments.", true, Project, Module.Parameters, FirstInput);
        }

        /// <exclude/>
        public override string Description
        {
            get
            {
                // Invalid properties yield null instead of a partial description.
                if (ArePropertiesValid)
                {
                    string fetchConditionString;
                    // The result is "Fetch last " plus the quantity text of LastMessages, then "
                    // from " and the connector description; other modes use the hours wording
                    // instead.
                    if (FetchMode == FetchEmailMode.LastMessages)
                        fetchConditionString = "last " + LastMessages.ToQuantityString("message", ContractsUtil.ColumnSuffix);
                    else
                        fetchConditionString = "messages (unread only) from last " + LastHours.ToQuantityString("hour", ContractsUtil.ColumnSuffix);

                    return "Fetch " + fetchConditionString + " from " + this.DataConnectorDefinition.Description;
                }
                else
                    return null;
            }
        }

        /// <exclude/>
        public override bool CausesSideEffects
        {
            // True when attachments are saved to the attachments folder or messages are changed on the server.
            get { return this.AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch || this.AfterFetchOption != AfterFetchEmailOption.DoNothing; }
        }

        /// <exclude/>
        public override void CollectColumnNames()
        {
            // Uses the same gates as ValidatePropertiesOverride, so only active values add
            // referenced column names; the connector contributes none here.
            if (!FetchFromInbox)
                FolderName.CollectColumnNames(RefColumnNames);
            if (PreFilterBySender)
                SenderContainsText.CollectColumnNames(RefColumnNames);
            if (PreFilterBySubject)
                SubjectContainsText.CollectColumnNames(RefColumnNames);
            if (FetchMode == FetchEmailMode.LastMessages)
                LastMessages.CollectColumnNames(RefColumnNames);
            else
                LastHours.CollectColumnNames(RefColumnNames);
            if (AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
                AttachmentsFolderPath.CollectColumnNames(RefColumnNames);
        }

        /// <exclude/>
        public override void CollectParameterNames()
        {
            // Unlike column collection, the connector adds its parameter names first, followed by
            // the same gated values.
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            if (!FetchFromInbox)
                FolderName.CollectParameterNames(RefParameterNames);
            if (PreFilterBySender)
                SenderContainsText.CollectParameterNames(RefParameterNames);
            if (PreFilterBySubject)
                SubjectContainsText.CollectParameterNames(RefParameterNames);
            if (FetchMode == FetchEmailMode.LastMessages)
                LastMessages.CollectParameterNames(RefParameterNames);
            else
                LastHours.CollectParameterNames(RefParameterNames);
            if (AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
                AttachmentsFolderPath.CollectParameterNames(RefParameterNames);
        }

        /// <exclude/>
        public override void ReadOverride(XElement data)
        {
            // Attribute defaults match the field initializers, so a missing attribute gives the
            // same state as a new action; for example, no "inbox" attribute means fetching from
            // the inbox.
            DataConnectorDefinition.Read(data.Element("collection"));
            FetchFromInbox = data.GetXAttributeBoolValue("inbox", true);
            // Child elements are read only when their flag is set; values that stay off keep their
            // current contents, which for a new instance are the constructor defaults.
            if (!FetchFromInbox)
                folderName.Read(data.Element("folder"));
            preFilterBySender = data.GetXAttributeBoolValue("prefilter_sender", false);
            if (preFilterBySender)
                senderContainsText.Read(data.Element("sender_filter"));
            preFilterBySubject = data.GetXAttributeBoolValue("prefilter_subject", false);
            if (preFilterBySubject)
                subjectContainsText.Read(data.Element("subject_filter"));
            // The mode is read before the numbers because it decides whether "number_of_messages"
            // or "hours" is read.
            fetchMode = data.GetXAttributeEnumValue<FetchEmailMode>("fetch_mode", FetchEmailMode.LastMessages);
            if (FetchMode == FetchEmailMode.LastMessages)
                LastMessages.Read(data.Element("number_of_messages"));
            else
                LastHours.Read(data.Element("hours"));
            fetchUnreadOnly = data.GetXAttributeBoolValue("unread_only", false);
            // Read before the folder path for the same reason: only a mode other than DoNotFetch
            // loads "attachments_folder".
            attachmentsMode = data.GetXAttributeEnumValue<FetchEmailAttachmentsMode>("attachments", FetchEmailAttachmentsMode.DoNotFetch);
            if (AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
                AttachmentsFolderPath.Read(data.Element("attachments_folder"));
            enableImagesInAttachments = data.GetXAttributeBoolValue("enable_images", false);
            // These settings have no dependent child element, so they are read unconditionally.
            this.fetchMessageId = data.GetXAttributeBoolValue("fetch_message_id", false);
            this.afterFetchOption = data.GetXAttributeEnumValue<AfterFetchEmailOption>("after_fetch_option", AfterFetchEmailOption.DoNothing);
        }

        /// <exclude/>
        public override XElement Save(string name)
        {
            // Attribute and element names here must match those in ReadOverride; a name that
            // differs would be read back as its default.
            XElement element = base.Save(name);
            element.Add(
                DataConnectorDefinition.Save("collection"),
                XmlUtil.CreateAttribute("inbox", FetchFromInbox),
                XmlUtil.CreateAttribute("fetch_mode", FetchMode));
            // Child elements follow the same gates as ReadOverride, so a disabled value is not
            // persisted and comes back as its default after a save and reload.
            if (!FetchFromInbox)
                element.Add(FolderName.Save("folder"));
            element.Add(XmlUtil.CreateAttribute("prefilter_sender", PreFilterBySender));
            if (PreFilterBySender)
                element.Add(SenderContainsText.Save("sender_filter"));
            element.Add(XmlUtil.CreateAttribute("prefilter_subject", PreFilterBySubject));
            if (PreFilterBySubject)
                element.Add(subjectContainsText.Save("subject_filter"));
            if (FetchMode == FetchEmailMode.LastMessages)
                element.Add(LastMessages.Save("number_of_messages"));
            else
                element.Add(LastHours.Save("hours"));
            element.Add(
                XmlUtil.CreateAttribute("unread_only", FetchUnreadOnly),
                XmlUtil.CreateAttribute("attachments", AttachmentsMode));
            if (AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
                element.Add(AttachmentsFolderPath.Save("attachments_folder"));
            // enable_images is written even when attachments are not fetched, matching its
            // unconditional read.
            element.Add(
                XmlUtil.CreateAttribute("fetch_message_id", FetchMessageId),
                XmlUtil.CreateAttribute("enable_images", EnableImagesInAttachments),
                XmlUtil.CreateAttribute("after_fetch_option", AfterFetchOption));
            return element;
        }


        /// <exclude/>
        public override ActionBase Clone()
        {
            // Every typified value is cloned rather than shared, so editing the copy's folder,
            // filters, numbers or path leaves this action untouched.
            var res = base.Clone<FetchEmailAction>();
            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            res.FetchFromInbox = this.FetchFromInbox;
            res.FolderName = this.FolderName.Clone();
            res.PreFilterBySender = PreFilterBySender;
            res.SenderContainsText = SenderContainsText.Clone();
            res.PreFilterBySubject = PreFilterBySubject;
            res.SubjectContainsText = SubjectContainsText.Clone();            
            res.FetchMode = FetchMode;
            // Both numbers are copied whatever the mode, so switching FetchMode on the copy keeps
            // the value already entered for the other mode.
            res.LastMessages = this.LastMessages.Clone();
            res.LastHours = this.LastHours.Clone();
            res.FetchUnreadOnly = this.FetchUnreadOnly;
            res.AttachmentsMode = this.AttachmentsMode;
            res.AttachmentsFolderPath = this.AttachmentsFolderPath.Clone();
            res.EnableImagesInAttachments = this.enableImagesInAttachments;
            res.FetchMessageId = this.FetchMessageId;
            res.AfterFetchOption = this.AfterFetchOption;
            return res;
        }
		
	
        /// <exclude/>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Source text shared by both fetch branches: either the inbox, or the named folder
            // wrapped in bold tags.
            string step1Text = this.FetchFromInbox ? "<b>Email</b> inbox" : "folder <b>" + this.FolderName.ToString("<b>", "</b>", false) + "</b> of the <b>Email</b> collection";
            if (this.FetchMode == FetchEmailMode.LastMessages)
            {
                // FirstValue means the count comes from the input step, so the text names that
                // column through ContractsUtil.ColumnName instead of giving a fixed quantity.
                if (this.LastMessages.Type == TypifiedNumberType.FirstValue)
                    step.Description.AddText("<b>Fetch</b> the set of last " + "messages" + " in " + step1Text + " on " + this.DataConnectorDefinition.Description +
                        " equal " + "to the amount provided in the first result column of the input step: " +
                        ContractsUtil.ColumnName(this.LastMessages.Value) + ".");
                else
                    step.Description.AddText("<b>Fetch</b> the " + LastMessages.ToQuantityString("message", ContractsUtil.ColumnSuffix) + 
                        " in " + step1Text + " on " + this.DataConnectorDefinition.Description + ".");
            }
            else
            {
                // Same distinction for the hour limit: a column name for FirstValue, otherwise the
                // quantity text.
                if (this.LastHours.Type == TypifiedNumberType.FirstValue)
                    step.Description.AddText("<b>Fetch</b> from " + step1Text + " on " + this.DataConnectorDefinition.Description + " messages that " +
                        "were received up to " + "N hours ago" + " where the amount of hours is equal to the amount provided in the first " +
                        "result column of the input step: " + ContractsUtil.ColumnName(this.LastHours.Value) + ".");
                else
                    step.Description.AddText("<b>Fetch</b> messages from last " + LastHours.ToQuantityString("hour", ContractsUtil.ColumnSuffix) + 
                        " in " + step1Text + " on " + this.DataConnectorDefinition.Description + ".");
            }
            // With unread and a sender filter, the text reads "(unread, sender contains: ...)" and
            // a subject part is appended after "; ". A filter whose flag is on but whose text has
            // no value is left out, so with only such filters on and unread off, the parentheses
            // are empty.
            if (this.FetchUnreadOnly || this.PreFilterBySender || this.PreFilterBySubject)
            {
                string conditionsText = string.Empty;
                if (this.FetchUnreadOnly)
                    conditionsText += "unread";  
                if (PreFilterBySender && this.SenderContainsText.HasValue)
                {
                    if (!string.IsNullOrEmpty(conditionsText))
                        conditionsText += ", ";
                    conditionsText += "sender contains: \"" + this.SenderContainsText.ToString(string.Empty, "\"", false);
                }                    
                if (PreFilterBySubject && this.SubjectContainsText.HasValue)
                {
                    if (!string.IsNullOrEmpty(conditionsText))
                        conditionsText += "; ";
                    conditionsText += "subject contains: \"" + this.SubjectContainsText.ToString(string.Empty, "\"", false);
                }                    
                conditionsText = "<b>Filter</b> fetched messages (" + conditionsText + ").";
                step.AddParagraph(conditionsText);               
            }
            Paragraph attachmentsParagraph = null;
            // Only SaveIntoOneFolder and CreateSubfolder produce an attachment paragraph; any
            // other mode leaves attachmentsParagraph null, and nothing about attachments is added
            // below.
            if (this.AttachmentsMode == FetchEmailAttachmentsMode.SaveIntoOneFolder)
            {
                attachmentsParagraph = new Paragraph("<b>Save all</b> attachments of fetched messages into same folder ");
                this.AttachmentsFolderPath.AddFolderToDocumentation(attachmentsParagraph, "<b>");
                attachmentsParagraph.AddText(" and into subfolders per each sender");
            }
            else if (this.AttachmentsMode == FetchEmailAttachmentsMode.CreateSubfolder)
            {
                attachmentsParagraph = new Paragraph("<b>Save messages</b> into subfolders ");
                this.AttachmentsFolderPath.AddFolderToDocumentation(attachmentsParagraph, "<b>");
                attachmentsParagraph.AddText("in format like " + "'Yyyy-MM-dd HH.mm.ss - Subject'");
            }
            if (attachmentsParagraph != null)
            {
                // The image note is appended to the attachment paragraph, so it appears only when
                // that paragraph exists.
                if (!EnableImagesInAttachments)
                    attachmentsParagraph.AddText(" and <b>Exclude</b> " + "images" + " smaller than " + "10 KB" + ".");
                step.AddParagraph(attachmentsParagraph);
            }
            // Only MarkRead and DeleteOnServer add a paragraph; DoNothing and any other option add
            // none.
            if (this.AfterFetchOption == AfterFetchEmailOption.MarkRead)
                step.AddParagraph("<b>Mark fetched</b> messages as <b>read</b>.");
            else if (this.AfterFetchOption == AfterFetchEmailOption.DeleteOnServer)
                step.AddParagraph("<b>Delete fetched</b> messages on server permanently!");
            // Rows are described per message when attachments are not fetched, otherwise per
            // attachment.
            string resTableInfo = AttachmentsMode == FetchEmailAttachmentsMode.DoNotFetch ? "messages" : "attachments";
            step.AddParagraph("Generate <b>results table</b> where each row corresponds to another " + resTableInfo + " and has at least the following columns:");
            // Seven base columns; optional ones go before "Attachments", which always ends the
            // list. With attachments fetched and message IDs on, the list has ten entries.
            var res = new List<string>() { "Sender", "To", "Subject", "Body", "Received", "Has attachment", "Is read" };
            if (AttachmentsMode != FetchEmailAttachmentsMode.DoNotFetch)
                res.Add("Filepath of attachment");
            if (FetchMessageId)
                res.Add("Message ID (unique sequential number to be used for delayed deletion)");
            res.Add("Attachments");
            step.Items.Add(new List(ListType.Unordered, res));            
        }
    }
}
