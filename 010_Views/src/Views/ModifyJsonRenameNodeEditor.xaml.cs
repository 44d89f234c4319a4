/*
 * Edits a command that renames a node in JSON data: the JSON path, the new name as typified text,
 * and what to do when the node is not found. RefreshView copies the command's values into the
 * controls. ApplyLink compares the controls with the command and records each differing property,
 * with its old and new value, in the status collection without touching the command. ClearView
 * writes the control values back into the command. OnAttached enables the path-pick action only
 * when the base supplies a non-empty column name.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ModifyJsonRenameNodeEditor.xaml
    /// </summary>
    internal sealed partial class ModifyJsonRenameNodeEditor : ModifyJsonControlBase
    {

        #region Constructor

        public ModifyJsonRenameNodeEditor(ModifyJsonCommandRenameNode command)
            : base(command)
        {
            InitializeComponent();

            // GetNodeNotFoundOption casts the selected index straight to the enum, so the order of
            // options filled here must match the enum's numeric values.
            this.comboBoxNodeNotFoundOption.SetEnumOptionsExcept<ModifyJsonNodeNotFoundOption>(null);

            this.NewNameEditor.ListOptionText = ResourceStrings.ResolveString(548613916);
            // Adds a side action to the path box that calls PickJsonPath, with its image and
            // tooltip resolved from resources.
            this.JsonPathBox.ConfigureSyncAction(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
                ResourceStrings.ResolveString(548606067),
                PickJsonPath);
        }

        #endregion

        #region ModifyJsonControlBase Implementation

        /// <summary>
        /// The cast relies on the constructor having passed a ModifyJsonCommandRenameNode to the
        /// base.
        /// </summary>
        public ModifyJsonCommandRenameNode GetCommand11() => (ModifyJsonCommandRenameNode)GetCommand();

        public override void RefreshView()
        {
            // Offers the input dataset's known column names; the current new name is passed along
            // only when it is a literal Value, otherwise an empty string.
            this.NewNameEditor.SetListValues(MetaDataset.GetKnownColumnNames(GetInputDataset(), GetCommand11().NewName.Type == TypifiedTextType.Value ? GetCommand11().NewName.Value : string.Empty));
            SetJsonPath(GetCommand11().JsonPath);
            // A clone goes to the editor, so ApplyLink can compare the edited value against the
            // command's own NewName object.
            SetNewName(GetCommand11().NewName.Clone());
            SetNodeNotFoundOption(GetCommand11().NodeNotFoundOption);
        }

        public override void ApplyLink(NamedItemCollection status)
        {
            // The path is compared after trimming, so edits that only add surrounding whitespace
            // are not recorded.
            if (GetJsonPath() != GetCommand11().JsonPath)
            {
                status.AddItem(GetCommand11(), nameof(ModifyJsonCommandRenameNode.JsonPath), GetCommand11().JsonPath, GetJsonPath());
            }
            if (!GetNewName().Equals(GetCommand11().NewName))
            {
                status.AddItem(GetCommand11(), nameof(ModifyJsonCommandRenameNode.NewName), GetCommand11().NewName, GetNewName());
            }
            if (GetNodeNotFoundOption() != GetCommand11().NodeNotFoundOption)
            {
                status.AddItem(GetCommand11(), nameof(ModifyJsonCommandRenameNode.NodeNotFoundOption), GetCommand11().NodeNotFoundOption, GetNodeNotFoundOption());
            }
        }

        public override void ClearView()
        {
            // The trimmed path is what gets stored.
            GetCommand11().JsonPath = GetJsonPath();
            GetCommand11().NewName = GetNewName();
            GetCommand11().NodeNotFoundOption = GetNodeNotFoundOption();
        }

        public override void OnAttached() =>
            this.JsonPathBox.SetActionEnabled(!String.IsNullOrEmpty(GetColumnName()));

        #endregion

        #region UI Properties and Events


        private string GetJsonPath() => this.JsonPathBox.Text.Trim();

        private void SetJsonPath(string jsonPath) => this.JsonPathBox.Text = jsonPath;

        private TypifiedText GetNewName() => this.NewNameEditor.TypifiedText;

        private void SetNewName(TypifiedText text) => this.NewNameEditor.SetValueWithColumns(text, GetInputDataset());

        /// <summary>
        /// Index N maps to the enum member with numeric value N.
        /// </summary>
        private ModifyJsonNodeNotFoundOption GetNodeNotFoundOption() => (ModifyJsonNodeNotFoundOption)this.comboBoxNodeNotFoundOption.SelectedIndex;

        private void SetNodeNotFoundOption(ModifyJsonNodeNotFoundOption option) => this.comboBoxNodeNotFoundOption.SelectedIndex = (int)option;

        #endregion
    }
}
