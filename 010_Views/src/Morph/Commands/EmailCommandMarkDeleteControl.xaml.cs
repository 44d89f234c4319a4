/*
 * Edits an email "mark delete" command. ShowPropertiesOverride loads the command's values into the
 * controls, Apply writes them back, and GetPropertyChanges records each field whose control value
 * differs from the command. All three go through the private properties at the end, which read and
 * set the controls directly. The inbox/folder radio pair decides whether the folder picker is
 * shown, stored and compared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for EmailCommandMarkDeleteControl.xaml
    /// </summary>
    internal partial class EmailCommandMarkDeleteControl : EmailCommandEditor
    {
        public EmailCommandMarkDeleteControl()
        {
            // InitializeComponent has to run first, since every control used below is created by
            // it.
            InitializeComponent();
            rsFailureOption.SetEnumOptionsExcept<EmailCommandFailureOption>(null);
            ctlFolderName.HideListOption();
            // The folder field offers no list choice. It gets an async input picker whose image
            // and caption come from resource ids and whose values come from
            // ResolveDataConnectorValueAsync.
            ctlFolderName.ShowAsyncInputPicker(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
                ResourceStrings.ResolveString(548607826),
                ResolveDataConnectorValueAsync);
        }

        public EmailCommandMarkDelete CastedCommand => (EmailCommandMarkDelete)GetCommand();

        protected override void ShowPropertiesOverride()
        {
            // The column combo is filled from the known column names of the action's first input,
            // and the command's stored column is passed along with them.
            cboMessageIdsColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, MessageIdsColumnName), CastedCommand.MessageIdsColumnName, false);
            UseInbox = CastedCommand.UseInbox;
            FolderName = CastedCommand.FolderName.Clone();
            FailureOption = CastedCommand.FailureOption;
            // Visibility is set after the radio state is loaded, so the folder picker matches the
            // stored UseInbox.
            SetAvailabilityOfControls();
        }

        public override void Apply()
        {
            CastedCommand.MessageIdsColumnName = MessageIdsColumnName;
            CastedCommand.UseInbox = UseInbox;
            // The folder name is written only when a folder is chosen; with the inbox selected the
            // command keeps whatever folder name it already had.
            if (!UseInbox)
            {
                CastedCommand.FolderName = FolderName;
            }
            CastedCommand.FailureOption= FailureOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each recorded entry carries the command, the property name, the old value and the
            // edited value; nothing is recorded while isShowingProperties is set.
            if (isShowingProperties)
            {
                return;
            }
            if (MessageIdsColumnName != CastedCommand.MessageIdsColumnName)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MessageIdsColumnName), CastedCommand.MessageIdsColumnName, MessageIdsColumnName);
            }
            if(UseInbox != CastedCommand.UseInbox)
            {
                // nameof(UseInbox) yields "UseInbox", the same text as the command's property
                // name, so the entry names the right property.
                propertyChanges.AddItem(CastedCommand, nameof(UseInbox), CastedCommand.UseInbox, UseInbox);
            }
            // A folder edit counts only while a folder is chosen, which matches Apply ignoring the
            // folder when the inbox is selected.
            if (!UseInbox && !FolderName.Equals(CastedCommand.FolderName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(FolderName), CastedCommand.FolderName, FolderName);
            }
            if (FailureOption != CastedCommand.FailureOption)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FailureOption), CastedCommand.FailureOption, FailureOption);
            }
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(!UseInbox, new UIElement[] { ctlFolderName });
            // The message id label is shown or hidden by the result of IsMessageIdChangedByMove.
            WpfUtil.SetVisibility(IsMessageIdChangedByMove(), new UIElement[] { lblMessageIDs });
            // Resize runs after the visibility changes because showing or hiding controls alters
            // the editor's height.
            GetActionContainer().Resize();
        }

        private void rbUseInbox_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbFolder_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #region properties synced with GUI
        private string MessageIdsColumnName => cboMessageIdsColumnName.SelectedValue;

        private bool UseInbox
        {
            // Only rbUseInbox is read, so the setter's false case depends on checking rbFolder
            // leaving rbUseInbox unchecked.
            get => rbUseInbox.IsChecked.Value;
            set
            {
                if (value)
                {
                    rbUseInbox.IsChecked = true;
                }
                else
                {
                    rbFolder.IsChecked = true;
                }
            }
        }

        private TypifiedText FolderName
        {
            get => ctlFolderName.TypifiedText;
            set => ctlFolderName.SetValueWithColumns(value, GetFirstInput());
        }

        private EmailCommandFailureOption FailureOption
        {
            // The selected index is taken as the enum's numeric value, so the option order must
            // follow the enum; for example, enum value 2 selects the third option.
            get => (EmailCommandFailureOption)rsFailureOption.SelectedIndex;
            set => rsFailureOption.SelectedIndex = (int)value;
        }
        #endregion
    }
}
