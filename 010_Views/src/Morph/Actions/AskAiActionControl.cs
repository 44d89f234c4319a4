/*
 * Edits an AskAiAction through WPF controls. ShowPropertiesOverride loads the action's connector,
 * prompts, token limit, usage-column flag and attachment paths into the controls.
 * GetPropertyChangesOverride compares the current control values with the action and records each
 * one that differs as an old/new pair. Apply writes the control values back onto the action. The
 * private properties wrap the controls, so these methods never touch the controls directly, and
 * the controls must be loaded before the other two methods read them.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Parameters;
using Morph.Server.Sdk.Model;
using System;
using System.Linq;
using Views;

#pragma warning disable CS1591
#pragma warning disable CS1573

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for AskAiActionControl.xaml
    /// </summary>
    partial class AskAiActionControl : ActionEditorBase
    {
        #region Constructors

        public AskAiActionControl()
        {
            InitializeComponent();
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The type casted Action property.
        /// </summary>
        /// <value>The action will be stored in this property when the ShowProperties methods runs.</value>
        public AskAiAction CastedAction
        {
            // The cast throws InvalidCastException if Action holds any other action type.
            get { return (AskAiAction)Action; }
        }

        #endregion // Properties

        #region Methods

        public override void ShowPropertiesOverride()
        {
            // Runs before the connector control is initialized, so the control receives the
            // definition after this call has made any selection.
            ConnectorSelection.AutoSelectConnector<OpenAiDataConnectorBase>(CastedAction.DataConnectorDefinition, false);

            // The control is given a clone rather than the action's own definition, and Apply
            // clones the result again before storing it.
            ctlDataConnector.Initialize(
                ResourceStrings.ResolveString(548610462),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone()
            );

            SystemPrompt = CastedAction.SystemPromptText;
            UserPrompt = CastedAction.UserPromptText;
            MaxTokens = CastedAction.MaximumLengthTokens;
            AddUsageColumns = CastedAction.AddColumnsWithUsageInfo;

            // With no container, a null project path is passed.
            ctlAttachmentNames.SetProjectFilePath(Container?.GetProjectFilePath());

            // The attachment control receives the first input's dataset.
            ctlAttachmentNames.SetMetaDataset(GetFirstInput());

            AttachmentNames = CastedAction.AttachmentNames.Clone();
        }

        /// <summary>
        /// Each block adds an entry only when the edited value differs from the stored one, with
        /// the resolved display name, the stored value and the edited value, in that order.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            NamedItemCollection propertyAndFieldCollection = propertyChanges;
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyAndFieldCollection.AddItem(ResourceStrings.ResolveString(548611010), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }

            if (!SystemPrompt.Equals(CastedAction.SystemPromptText))
            {
                propertyAndFieldCollection.AddItem(ResourceStrings.ResolveString(548610449), CastedAction.SystemPromptText, SystemPrompt);
            }

            if (!UserPrompt.Equals(CastedAction.UserPromptText))
            {
                propertyAndFieldCollection.AddItem(ResourceStrings.ResolveString(548610490), CastedAction.UserPromptText, UserPrompt);
            }

            if (!MaxTokens.Equals(CastedAction.MaximumLengthTokens))
            {
                propertyAndFieldCollection.AddItem(ResourceStrings.ResolveString(548610469), CastedAction.MaximumLengthTokens, MaxTokens);
            }

            if (!AddUsageColumns.Equals(CastedAction.AddColumnsWithUsageInfo))
            {
                propertyAndFieldCollection.AddItem(ResourceStrings.ResolveString(548610379), CastedAction.AddColumnsWithUsageInfo, AddUsageColumns);
            }

            // SequenceEqual is order-sensitive: the same paths in a different order still count as
            // a change.
            if (!AttachmentNames.SequenceEqual(CastedAction.AttachmentNames, new TypifiedPathComparer()))
            {
                propertyAndFieldCollection.AddItem(ResourceStrings.ResolveString(548610413), CastedAction.AttachmentNames, AttachmentNames);
            }
        }

        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.SystemPromptText = SystemPrompt;
            CastedAction.UserPromptText = UserPrompt;
            CastedAction.MaximumLengthTokens = MaxTokens;
            CastedAction.AddColumnsWithUsageInfo = AddUsageColumns;
            // Unlike the connector definition, the path collection returned by the control is
            // stored without cloning.
            CastedAction.AttachmentNames = AttachmentNames;
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        string SystemPrompt
        {
            get { return ctlSystemPrompt.Text; }
            set { ctlSystemPrompt.Text = value; }
        }

        string UserPrompt
        {
            get { return ctlUserPrompt.Text; }
            set { ctlUserPrompt.Text = value; }
        }

        int MaxTokens
        {
            // An empty numeric box reads as 0 rather than null.
            get { return (int)(numMaxTokens.Value ?? 0); }
            set { numMaxTokens.Value = value; }
        }

        bool AddUsageColumns
        {
            // An unset (null) checkbox state reads as false.
            get { return chkAddUsageColumns.IsChecked ?? false; }
            set { chkAddUsageColumns.IsChecked = value; }
        }

        TypifiedPathCollection AttachmentNames
        {
            get { return ctlAttachmentNames.GetPaths(); }
            set { ctlAttachmentNames.SetPaths(value); }
        }

        /// <summary>
        /// Passes the attachment control's resize request on to the container, so the surrounding
        /// layout is recalculated.
        /// </summary>
        void ctlAttachmentNames_ResizeRequest(object sender, EventArgs e)
        {
            Container.Resize();
        }

        #endregion Methods


    }

}
