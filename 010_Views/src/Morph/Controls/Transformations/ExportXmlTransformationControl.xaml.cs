/*
 * A WPF editor for an export-XML action. The constructor fills the three selectors with enum
 * members, and the file-name picker gets its open button once the control has loaded.
 * ShowPropertiesOverride copies the action's settings into the controls.
 * GetPropertyChangesOverride then lists each setting whose edited value differs from the action's
 * value, and Apply writes every value back. The private properties at the end turn control state
 * into typed values. Each selector's index is used directly as the enum value.
 */
using System;
using Views;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System.Windows;

namespace Morph.Controls.Transformations
{
    internal partial class ExportXmlActionControl : ActionEditorBase
    {
        public ExportXmlActionControl()
        {
            this.InitializeComponent();
            // The open button is set up in the Loaded handler, so GetProject, GetModule and
            // GetFirstInput are called then rather than during construction.
            Loaded += control_Loaded;
            // The items are loaded here because the FileLayout, ProhibitedCharacterOption and
            // FileExistsAction properties cast SelectedIndex straight to the enum. Index 0 must
            // therefore be the member whose value is 0, and so on.
            this.rsFileLayout.LoadEnumItems<ExportXmlFileLayout>();
            this.rsProhibitedCharacterOption.LoadEnumItems<ExportXmlProhibitedCharacterOption>();
            this.rsFileExistsAction.LoadEnumItems<FileExistsOptionWithRename>();
        }

        private void control_Loaded(object sender, EventArgs e)
        {
            this.ctlFileName.ShowOpenButton(ResourceStrings.Lookup(1419656241), this.GetProject(), this.GetModule(), this.GetFirstInput(), null);
        }

        public ExportXmlAction CastedTransformation
        {
            // The cast throws if the edited action is not an ExportXmlAction.
            get { return (ExportXmlAction)(object)this.Action; }
        }

        public override void ShowPropertiesOverride()
        {
            // The path is cloned, so the control edits its own instance while the action keeps its
            // original until Apply. That lets the Equals check in GetPropertyChangesOverride
            // detect an edit.
            this.FileName = this.CastedTransformation.FileName.Clone();
            this.FileLayout = this.CastedTransformation.FileLayout;
            this.ProhibitedCharacterOption = this.CastedTransformation.ProhibitedCharacterOption;
            this.IndentElements = this.CastedTransformation.IndentElements;
            this.OmitXmlDeclaration = this.CastedTransformation.OmitXmlDeclaration;
            this.FileExistsAction = this.CastedTransformation.FileExistsOption;
        }

        public override void SetInitialFocus()
        {
            this.ctlFileName.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each differing setting adds a label, the action's old value and the edited value.
            // For example, if the action has IndentElements false and the box is checked, the
            // entry holds false then true. The file name uses Equals because it is an object,
            // while the other settings are compared with !=.
            if (!this.FileName.Equals(this.CastedTransformation.FileName)) { propertyChanges.Add(ResourceStrings.Lookup(1419656565), this.CastedTransformation.FileName, this.FileName); }
            if (this.FileLayout != this.CastedTransformation.FileLayout) { propertyChanges.Add(ResourceStrings.Lookup(1419705216), this.CastedTransformation.FileLayout, this.FileLayout); }
            if (this.ProhibitedCharacterOption != this.CastedTransformation.ProhibitedCharacterOption) { propertyChanges.Add(ResourceStrings.Lookup(1419705239), this.CastedTransformation.ProhibitedCharacterOption, this.ProhibitedCharacterOption); }
            if (this.IndentElements != this.CastedTransformation.IndentElements) { propertyChanges.Add(ResourceStrings.Lookup(1419705271), this.CastedTransformation.IndentElements, this.IndentElements); }
            if (this.OmitXmlDeclaration != this.CastedTransformation.OmitXmlDeclaration) { propertyChanges.Add(ResourceStrings.Lookup(1419705418), this.CastedTransformation.OmitXmlDeclaration, this.OmitXmlDeclaration); }
            if (this.FileExistsAction != this.CastedTransformation.FileExistsOption) { propertyChanges.Add(ResourceStrings.Lookup(1419665189), this.CastedTransformation.FileExistsOption, this.FileExistsAction); }
        }

        public override void Apply()
        {
            // This assigns the control's path instance itself, not a copy. A later
            // ShowPropertiesOverride clones it again.
            this.CastedTransformation.FileName = this.FileName;
            this.CastedTransformation.FileLayout = this.FileLayout;
            this.CastedTransformation.ProhibitedCharacterOption = this.ProhibitedCharacterOption;
            this.CastedTransformation.IndentElements = this.IndentElements;
            this.CastedTransformation.OmitXmlDeclaration = this.OmitXmlDeclaration;
            this.CastedTransformation.FileExistsOption = this.FileExistsAction;
        }

        public override bool Validate()
        {
            // Only the file-name control is validated, and its failure alone makes the whole
            // editor invalid.
            if (!this.ctlFileName.Validate(null, null)) { return false; }
            return true;
        }

        public override bool ValidateRelativePath()
        {
            return this.ctlFileName.ValidateRelativePath();
        }

        private TypifiedPath FileName
        {
            get { return this.ctlFileName.TypifiedPath; }
            set { this.ctlFileName.TypifiedPath = value; }
        }

        private ExportXmlFileLayout FileLayout
        {
            // A selector index of 1 gives the enum value 1, which works only while enum numbering
            // follows the order of the loaded items.
            get { return (ExportXmlFileLayout)this.rsFileLayout.SelectedIndex; }
            set { this.rsFileLayout.SelectedIndex = (int)value; }
        }

        private ExportXmlProhibitedCharacterOption ProhibitedCharacterOption
        {
            get { return (ExportXmlProhibitedCharacterOption)this.rsProhibitedCharacterOption.SelectedIndex; }
            set { this.rsProhibitedCharacterOption.SelectedIndex = (int)value; }
        }

        private bool IndentElements
        {
            // IsChecked is a nullable bool, so its Value is read.
            get { return this.chkIndentElements.IsChecked.Value; }
            set { this.chkIndentElements.IsChecked = value; }
        }

        private bool OmitXmlDeclaration
        {
            get { return this.chkOmitXmlDeclaration.IsChecked.Value; }
            set { this.chkOmitXmlDeclaration.IsChecked = value; }
        }

        private FileExistsOptionWithRename FileExistsAction
        {
            get { return (FileExistsOptionWithRename)this.rsFileExistsAction.SelectedIndex; }
            set { this.rsFileExistsAction.SelectedIndex = (int)value; }
        }
    }
}
