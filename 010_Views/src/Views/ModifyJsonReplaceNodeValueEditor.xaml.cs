/*
 * Edits a command that replaces a JSON node's value, using four controls: a path text box, a
 * typified value box, a check box and a combo box of node-not-found options. RefreshView loads the
 * command's JsonPath, Value, InsertDates and NodeNotFoundOption into the controls. ApplyLink
 * compares each control with the command and records one named change for each field that differs.
 * ClearView writes the control values back into the command. All three go through the private
 * properties at the end, which are the only link between the controls and the command.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Interfaces;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using System;

namespace Views
{
    /// <summary>
    /// Interaction logic for ModifyJsonReplaceNodeValueEditor.xaml
    /// </summary>
    internal sealed partial class ModifyJsonReplaceNodeValueEditor : ModifyJsonControlBase
    {
        public ModifyJsonReplaceNodeValueEditor(ModifyJsonCommandReplaceNodeValue action) : base(action)
        {
            InitializeComponent();

            // The combo box gets options from ModifyJsonNodeNotFoundOption. InsertDatesEnabled
            // casts the selected index straight to that enum, so the position of each item must
            // match its numeric enum value.
            this.nodeNotFoundComboBox.SetEnumOptionsExcept<ModifyJsonNodeNotFoundOption>(null);
            this.valueBox.ListOptionText = ResourceStrings.ResolveString(548613916);
            
            // The sync action on the path box hands its argument to PickJsonPath.
            this.jsonPathBox.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548606067), x => this.PickJsonPath(x));
        }

        #region Private Methods
        #endregion

        #region Public Methods
        public ModifyJsonCommandReplaceNodeValue GetCommand7()
        {
            return (ModifyJsonCommandReplaceNodeValue)(object)this.GetCommand();
        }
        #endregion
        #region Override Methods
        public override void RefreshView()
        {
            // The suggestion list holds the known column names of the input dataset. The current
            // value's text is passed along only when its type is Text; otherwise an empty string
            // is passed.
            this.valueBox.SetListValues(MetaDataset.GetKnownColumnNames(this.GetInputDataset(), (GetCommand7().Value.Type == TypifiedTextType.Text)?GetCommand7().Value.Value : string.Empty));
            

            this.NewJsonPath = (GetCommand7().JsonPath);
            this.Value = GetCommand7().Value.Clone();
            this.InsertDatesChecked = GetCommand7().InsertDates;
            this.InsertDatesEnabled = GetCommand7().NodeNotFoundOption;
        }

        public override void ApplyLink(NamedItemCollection changes)
        {
            // NewJsonPath trims the box text, so a stored path with surrounding spaces reports a
            // change even when untouched. For example, a stored " $.a " is shown, read back as
            // "$.a", and the two differ.
            if (this.NewJsonPath != GetCommand7().JsonPath)
                changes.AddItem(this.GetCommand7(), ResourceStrings.ResolveString(548605982), GetCommand7().JsonPath, this.NewJsonPath);
            if (!this.Value.Equals(GetCommand7().Value))
                changes.AddItem(this.GetCommand7(), ResourceStrings.ResolveString(548617303), GetCommand7().Value, this.Value);
            if (this.InsertDatesChecked != GetCommand7().InsertDates)
                changes.AddItem(this.GetCommand7(), ResourceStrings.ResolveString(548555559), GetCommand7().InsertDates, this.InsertDatesChecked);
            if (this.InsertDatesEnabled != GetCommand7().NodeNotFoundOption)
                changes.AddItem(this.GetCommand7(), ResourceStrings.ResolveString(548555441), GetCommand7().NodeNotFoundOption, this.InsertDatesEnabled);
        }
        public override void ClearView()
        {
            // Writes the control values back into the command in the same field order that
            // ApplyLink compares them. The path is stored in its trimmed form.
            GetCommand7().JsonPath = this.NewJsonPath;
            GetCommand7().Value = this.Value;
            GetCommand7().InsertDates = this.InsertDatesChecked;
            GetCommand7().NodeNotFoundOption = this.InsertDatesEnabled;
        }
        #endregion

        #region Taken From Different Designer File
        public override void OnAttached()
        {
            // The path box action is enabled only when GetColumnName returns a non-empty string.
            this.jsonPathBox.SetActionEnabled(!string.IsNullOrEmpty(this.GetColumnName()));
        }
        #endregion
        #region Ui Handling
        private string NewJsonPath
        {
            get
            {
                return this.jsonPathBox.Text.Trim();
            }
            set
            {
                this.jsonPathBox.Text = value;
            }
        }

        private TypifiedText Value
        {
            get
            {
                return this.valueBox.TypifiedText;
            }
            set
            {
                this.valueBox.SetValueWithColumns(value, this.GetInputDataset());
            }
        }

        private bool InsertDatesChecked
        {
            get
            {
                // IsChecked is a nullable bool, and .Value throws InvalidOperationException when
                // it is null, so the check box must hold true or false here.
                return this.insertDatesCheckBox.IsChecked.Value;
            }
            set
            {
                this.insertDatesCheckBox.IsChecked = value;
            }
        }

        private ModifyJsonNodeNotFoundOption InsertDatesEnabled
        {
            get
            {
                // When nothing is selected, SelectedIndex is -1, and that value is cast to the
                // enum unchanged.
                return (ModifyJsonNodeNotFoundOption)this.nodeNotFoundComboBox.SelectedIndex;
            }
            set
            {
                this.nodeNotFoundComboBox.SelectedIndex = (int)value;
            }
        }
        #endregion
    }
}
