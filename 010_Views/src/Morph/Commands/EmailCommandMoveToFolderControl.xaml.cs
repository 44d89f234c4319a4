/*
 * Edits an email "move to folder" command whose source and destination are each either the inbox
 * or a named folder. ShowPropertiesOverride loads the command into the controls, Apply writes the
 * controls back, and GetPropertyChanges records each field whose control value differs from the
 * command. All three go through the private properties at the end, which read and set the controls
 * directly. Each inbox/folder radio pair decides whether its own folder picker is shown, stored
 * and compared.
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
    /// Interaction logic for EmailCommandMoveToFolderControl.xaml
    /// </summary>
    internal partial class EmailCommandMoveToFolderControl : EmailCommandEditor
    {
        public EmailCommandMoveToFolderControl()
        {
            // InitializeComponent must come first because both folder pickers and the radio
            // buttons are created by it.
            InitializeComponent();
            rsFailureOption.SetEnumOptionsExcept<EmailCommandFailureOption>(null);
            ctlSourceFolderName.HideListOption();
            // Both folder fields hide the list option and share the same async picker setup. The
            // image and caption come from resource ids, and the values come from
            // ResolveDataConnectorValueAsync.
            ctlSourceFolderName.ShowAsyncInputPicker(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
                ResourceStrings.ResolveString(548607826),
                ResolveDataConnectorValueAsync);
            ctlDestinationFolderName.HideListOption();
            ctlDestinationFolderName.ShowAsyncInputPicker(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
                ResourceStrings.ResolveString(548607826),
                ResolveDataConnectorValueAsync);
        }

        public EmailCommandMoveToFolder CastedCommand => (EmailCommandMoveToFolder)GetCommand();

        protected override void ShowPropertiesOverride()
        {
            // The column combo is filled from the known column names of the action's first input,
            // and the command's stored column is passed along with them.
            cboMessageIdsColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, MessageIdsColumnName), CastedCommand.MessageIdsColumnName, false);
            UseInboxAsSource = CastedCommand.UseInboxAsSource;
            SourceFolderName = CastedCommand.SourceFolderName.Clone();
            UseInboxAsDestination = CastedCommand.UseInboxAsDestination;
            DestinationFolderName = CastedCommand.DestinationFolderName.Clone();
            FailureOption = CastedCommand.FailureOption;
            // This runs last so both folder pickers follow the radio states that were just loaded.
            SetAvailabilityOfControls();
        }

        public override void Apply()
        {
            CastedCommand.MessageIdsColumnName = MessageIdsColumnName;
            CastedCommand.UseInboxAsSource = UseInboxAsSource;
            // With a folder chosen the picker's text is stored; with the inbox chosen the
            // command's folder name is cleared, so an inbox source keeps no leftover folder text.
            if (!UseInboxAsSource)
            {
                CastedCommand.SourceFolderName = SourceFolderName;
            }
            else
            {
                CastedCommand.SourceFolderName.Clear();
            }
            CastedCommand.UseInboxAsDestination = UseInboxAsDestination;
            // The destination follows the same rule as the source: store the picker text for a
            // folder, clear the name for the inbox.
            if (!UseInboxAsDestination)
            {
                CastedCommand.DestinationFolderName = DestinationFolderName;
            }
            else
            {
                CastedCommand.DestinationFolderName.Clear();
            }
            CastedCommand.FailureOption = FailureOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Nothing is recorded while isShowingProperties is set. Otherwise each entry holds the
            // command, the property name, the old value and the edited value.
            if (isShowingProperties)
            {
                return;
            }
            if (MessageIdsColumnName != CastedCommand.MessageIdsColumnName)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MessageIdsColumnName), CastedCommand.MessageIdsColumnName, MessageIdsColumnName);
            }
            if (UseInboxAsSource != CastedCommand.UseInboxAsSource)
            {
                propertyChanges.AddItem(CastedCommand, nameof(UseInboxAsSource), CastedCommand.UseInboxAsSource, UseInboxAsSource);
            }
            // A source folder edit is reported only while a folder is chosen, since Apply clears
            // the name for an inbox source rather than storing the picker text.
            if (!UseInboxAsSource && !SourceFolderName.Equals(CastedCommand.SourceFolderName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(SourceFolderName), CastedCommand.SourceFolderName, SourceFolderName);
            }
            if (UseInboxAsDestination != CastedCommand.UseInboxAsDestination)
            {
                propertyChanges.AddItem(CastedCommand, nameof(UseInboxAsDestination), CastedCommand.UseInboxAsDestination, UseInboxAsDestination);
            }
            // The same rule applies to the destination: with the inbox chosen, its picker text is
            // not compared.
            if (!UseInboxAsDestination && !DestinationFolderName.Equals(CastedCommand.DestinationFolderName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(DestinationFolderName), CastedCommand.DestinationFolderName, DestinationFolderName);
            }
            if (FailureOption != CastedCommand.FailureOption)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FailureOption), CastedCommand.FailureOption, FailureOption);
            }
        }

        private void SetAvailabilityOfControls()
        {
            // Each picker's visibility depends only on its own radio pair; for example, an inbox
            // source with a folder destination shows only the destination picker.
            WpfUtil.SetVisibility(!UseInboxAsSource, new UIElement[] { ctlSourceFolderName });
            WpfUtil.SetVisibility(!UseInboxAsDestination, new UIElement[] { ctlDestinationFolderName });
            // Resize runs after the visibility changes because a shown or hidden picker changes
            // the editor's height.
            GetActionContainer().Resize();
        }

        /// <summary>
        /// Each of the four radio handlers re-runs the same visibility rules for both pickers,
        /// whichever pair changed.
        /// </summary>
        private void rbUseInboxAsSource_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbSourceFolder_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbUseInboxAsDestination_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbDestinationFolder_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #region properties synced with GUI
        private string MessageIdsColumnName => cboMessageIdsColumnName.SelectedValue;

        private bool UseInboxAsSource
        {
            // Only the inbox button is read, so setting false depends on checking rbSourceFolder
            // leaving rbUseInboxAsSource unchecked.
            get => rbUseInboxAsSource.IsChecked.Value;
            set
            {
                if (value)
                {
                    rbUseInboxAsSource.IsChecked = true;
                }
                else
                {
                    rbSourceFolder.IsChecked = true;
                }
            }
        }

        private TypifiedText SourceFolderName
        {
            get => ctlSourceFolderName.TypifiedText;
            set => ctlSourceFolderName.SetValueWithColumns(value, GetFirstInput());
        }

        private bool UseInboxAsDestination
        {
            // The destination pair works like the source pair: the getter reads only
            // rbUseInboxAsDestination, and the setter checks one button of the pair.
            get => rbUseInboxAsDestination.IsChecked.Value;
            set
            {
                if (value)
                {
                    rbUseInboxAsDestination.IsChecked = true;
                }
                else
                {
                    rbDestinationFolder.IsChecked = true;
                }
            }
        }

        private TypifiedText DestinationFolderName
        {
            get => ctlDestinationFolderName.TypifiedText;
            set => ctlDestinationFolderName.SetValueWithColumns(value, GetFirstInput());
        }

        private EmailCommandFailureOption FailureOption
        {
            // The selected index is taken as the enum's numeric value, so the option order must
            // follow the enum; for example, enum value 1 selects the second option.
            get => (EmailCommandFailureOption)rsFailureOption.SelectedIndex;
            set => rsFailureOption.SelectedIndex = (int)value;
        }
#endregion
    }
}
