using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using LowercaseStrings;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ParseJsonActionEditor.xaml
    /// </summary>
    internal sealed partial class ParseJsonActionEditor : EditorActionBase
    {
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ParseJsonActionEditor()
        {
            InitializeComponent();
            // The combo box items are filled in enum declaration order, so an item's index doubles
            // as the enum value; GetParsingMode and SetParsingMode rely on this and break if the
            // enum gets explicit or gapped values.
            this.ParsingModeBox.FillWithEnumValues<JsonParsingMode>();
        }

        /// <summary>
        /// Gets the ParseJsonAction contained in the dialog
        /// </summary>
        /// <returns>The ParseJsonAction</returns>
        public ParseJsonAction CurrentAction()
        {
            // Throws InvalidCastException if the base Action holds any other action type.
            return (ParseJsonAction) this.Action;
        }

        /// <summary>
        /// Overriden to update the settings in the control from the ParseJsonAction
        /// </summary>
        public override void LoadFromAction()
        {
            // Loads the control values from the action; Validate compares against the action, so
            // SaveToAction must not run first or no differences show.
            this.SetDontDeleteOriginalColumn(CurrentAction().DontDeleteOriginalColumn);
            this.SetParsingMode(CurrentAction().ParsingMode);
        }

        /// <summary>
        /// Overriden to tell whether the settings can be edited
        /// </summary>
        /// <returns>True</returns>
        public override bool IsEditable()
        {
            return true;
        }

        /// <summary>
        /// Overriden to store the settings of the control in the ParseJsonAction
        /// </summary>
        public override void SaveToAction()
        {
            this.CurrentAction().DontDeleteOriginalColumn = this.GetDontDeleteOriginalColumn();
            this.CurrentAction().ParsingMode = this.GetParsingMode();
        }

        /// <summary>
        /// Records the values of the action that differ from the control settings
        /// </summary>
        /// <param name="e">The change log to add to</param>
        public override void Validate(ChangeLog e)
        {
            // Each differing setting adds one entry with the old action value first and the new
            // control value second.
            if (this.GetDontDeleteOriginalColumn() != this.CurrentAction().DontDeleteOriginalColumn)
            {
                e.Add(S.Value, this.CurrentAction().DontDeleteOriginalColumn, this.GetDontDeleteOriginalColumn());
            }

            if (this.GetParsingMode() != this.CurrentAction().ParsingMode)
            {
                e.Add(S.Mode, this.CurrentAction().ParsingMode, this.GetParsingMode());
            }
        }

        /// <summary>
        /// Overriden to give the default size of the dialog
        /// </summary>
        public override Size DefaultWindowSize
        {
            get { return new Size(350, 200); }
        }

        /// <summary>
        /// Gets whether the box is checked, meaning the original column should not be removed
        /// </summary>
        /// <returns>True if the box is checked otherwise False</returns>
        private bool GetDontDeleteOriginalColumn()
        {
            // Reading Value throws InvalidOperationException if the box is ever left indeterminate
            // (IsChecked null).
            return this.DontDeleteOptionBox.IsChecked.Value;
        }

        /// <summary>
        /// Checks the box if value is True, unchecks it if False
        /// </summary>
        /// <param name="value">True to check the box, False to uncheck it</param>
        private void SetDontDeleteOriginalColumn(bool value)
        {
            this.DontDeleteOptionBox.IsChecked = value;
        }

        /// <summary>
        /// Gets the selected parsing mode
        /// </summary>
        /// <returns>The JsonParsingMode selected</returns>
        public JsonParsingMode GetParsingMode()
        {
            // An index of -1 when nothing is selected casts to an undefined enum value rather than
            // failing.
            return (JsonParsingMode) this.ParsingModeBox.SelectedIndex;
        }

        /// <summary>
        /// Sets the selected index from the given enum value
        /// </summary>
        /// <param name="value">The JsonParsingMode to select</param>
        public void SetParsingMode(JsonParsingMode value)
        {
            this.ParsingModeBox.SelectedIndex = (int) value;
        }
    }
}
