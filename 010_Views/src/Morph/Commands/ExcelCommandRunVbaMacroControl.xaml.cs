/*
 * Edits an Excel "run VBA macro" command: the macro name, whether to capture the return value, an
 * argument list and what to do when the macro fails. ShowPropertiesOverride loads these into the
 * controls, Apply writes them back, and GetPropertyChanges reports each field that differs from
 * the command. The arguments editor receives the first input's metadata in the constructor and
 * asks for resizes through ctlMacroArguments_ResizeRequest.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for ExcelCommandRunVbaMacroControl.xaml
    /// </summary>
    internal partial class ExcelCommandRunVbaMacroControl : ExcelCommandEditor
    {
        public ExcelCommandRunVbaMacroControl(ExcelCommandRunVbaMacro command) : base(command)
        {
            InitializeComponent();
            // The argument editor receives the first input right after the controls exist, before
            // any arguments are loaded into it.
            ctlMacroArguments.SetMetaDataset(GetFirstInput());
            // The macro name can be entered but not chosen from a list.
            ctlMacroName.HideListOption();
            rsMacroFailureOption.SetEnumOptionsExcept<ExcelCommandMacroFailureOption>(null);
        }

        public ExcelCommandRunVbaMacro CastedCommand => (ExcelCommandRunVbaMacro)GetCommand();

        public override void ShowPropertiesOverride()
        {
            MacroName = CastedCommand.MacroName.Clone();
            CaptureReturnValue = CastedCommand.CaptureReturnValue;
            MacroArguments = CastedCommand.MacroArguments.Clone();
            MacroFailureOption = CastedCommand.MacroFailureOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!MacroName.Equals(CastedCommand.MacroName))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MacroName), CastedCommand.MacroName, MacroName);
            }
            if (CaptureReturnValue != CastedCommand.CaptureReturnValue)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.CaptureReturnValue), CastedCommand.CaptureReturnValue, CaptureReturnValue);
            }
            // Arguments are compared in order, item by item, with TypifiedTextComparer. The same
            // arguments in a different order, or one argument more or fewer, count as a change.
            if (!MacroArguments.SequenceEqual(CastedCommand.MacroArguments, new TypifiedTextComparer()))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MacroArguments), CastedCommand.MacroArguments, MacroArguments);
            }
            if (MacroFailureOption != CastedCommand.MacroFailureOption)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MacroFailureOption), CastedCommand.MacroFailureOption, MacroFailureOption);
            }
        }

        public override void Apply()
        {
            CastedCommand.MacroName = MacroName;
            CastedCommand.CaptureReturnValue = CaptureReturnValue;
            CastedCommand.MacroArguments = MacroArguments;
            CastedCommand.MacroFailureOption = MacroFailureOption;
        }

        /// <summary>
        /// Handles the argument editor's resize requests; the null check skips the resize when no
        /// action container is returned.
        /// </summary>
        private void ctlMacroArguments_ResizeRequest(object sender, EventArgs e)
        {
            GetActionContainer()?.Resize();
        }

        #region properties synced with GUI
        private TypifiedText MacroName
        {
            get => ctlMacroName.TypifiedText;
            set => ctlMacroName.SetValueWithColumns(value, GetFirstInput());
        }

        private bool CaptureReturnValue
        {
            // IsChecked.Value reads the check box as a plain bool, so it expects a checked or
            // unchecked state; a null state would throw.
            get => chkCaptureReturnValue.IsChecked.Value;
            set => chkCaptureReturnValue.IsChecked = value;
        }

        private TypifiedTextCollection MacroArguments
        {
            // The getter returns the editor's items as a TypifiedTextCollection, and Apply assigns
            // that collection to the command.
            get => ctlMacroArguments.GetItems();
            set => ctlMacroArguments.SetItems(value);
        }

        private ExcelCommandMacroFailureOption MacroFailureOption
        {
            // The selected index is taken as the enum's numeric value, so the failure options must
            // appear in enum order; for example, enum value 0 selects the first option.
            get => (ExcelCommandMacroFailureOption)rsMacroFailureOption.SelectedIndex;
            set => rsMacroFailureOption.SelectedIndex = (int)value;
        }
        #endregion
    }
}
