using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for AmazonCommandTransformationControl.xaml
    /// </summary>
    internal partial class AmazonCommandTransformationControl : ActionEditorBase
    {
        private CommandEditorBase2 _commandControl;


        public AmazonCommandTransformationControl()
        {
            InitializeComponent();
        }


        public AmazonCommandTransformation CastedTransformation
        {
            get { return (AmazonCommandTransformation)GetAction(); }
        }


        public override void ShowPropertiesOverride()
        {
            // Detach the handler while the combo box is set from the stored value, so that loading
            // does not run the selection-changed path and rebuild the child editor a second time.
            cboCommandType.SelectionChanged -= this.cboCommandType_SelectionChanged;

            // Rebuild the child editor when none exists yet or when the stored command type
            // differs from the combo box selection; otherwise keep the existing editor and only
            // reload its values.
            if (_commandControl == null || CommandType != CastedTransformation.CommandType)
            {
                cboCommandType.Initialize(CastedTransformation.CommandType);
                LoadCommandControl();
            }
            else
            {
                _commandControl.LoadValues();
            }

            // Reattach only after loading, so that from here on only user selections rebuild the
            // child editor.
            cboCommandType.SelectionChanged += this.cboCommandType_SelectionChanged;
        }


        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }


        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (CommandType != CastedTransformation.CommandType)
            {
                // The old value comes from the transformation and the new value from the combo
                // box, so nothing is reported until the user picks a different type.
                propertyChanges.Add("commandType", CastedTransformation.CommandType, CommandType);
            }

            if (_commandControl != null)
            {
                _commandControl.ReportChanges(propertyChanges);
            }
        }


        public override void Apply()
        {
            // Save the child editor's values before reading its command, so the command reflects
            // the latest edits.
            CastedTransformation.CommandType = CommandType;
            _commandControl.SaveValues();
            CastedTransformation.Command = _commandControl.GetCommand();
        }


        public override bool Validate()
        {
            // Validation goes to the child editor, which assumes one was loaded by
            // ShowPropertiesOverride.
            if (!_commandControl.IsValid())
            {
                return false;
            }
            
            return true;
        }


        public override void Dispose()
        {
            _commandControl.Dispose();
        }


        private void LoadCommandControl()
        {
            // Unhook the old editor's change handler before removing it from the grid, so a
            // discarded editor can no longer raise change notifications through this control.
            if (_commandControl != null)
            {
                _commandControl.RemoveChangeHandler(new Action<EventArgs>(OnChildChanged));
                grid.Children.Remove(_commandControl);
            }

            if (this.CommandType == AmazonCommandType.ListFiles)
            {
                _commandControl = new AmazonListFilesCommandControl();
            }
            else if (this.CommandType == AmazonCommandType.DownloadFile)
            {
                _commandControl = new AmazonDownloadFileEditor();
            }
            else if (this.CommandType == AmazonCommandType.DownloadFolder)
            {
                _commandControl = new AmazonDownloadFolderCommandControl();
            }
            else if (this.CommandType == AmazonCommandType.UploadFile)
            {
                _commandControl = new AmazonUploadFileCommandControl();
            }
            else if (this.CommandType == AmazonCommandType.UploadFolder)
            {
                _commandControl = new UploadFolderCommandControl();
            }
            else if (this.CommandType == AmazonCommandType.DeleteFile)
            {
                _commandControl = new AmazonDeleteFileCommandControl();
            }

            // The child editor spans both columns of the last, star-sized row, below the command
            // type combo box in row 0.
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);

            // Each command type has its own stored command object, so the editor for that type is
            // initialized with the matching property.
            if (this.CommandType == AmazonCommandType.ListFiles)
            {
                _commandControl.Initialize(CastedTransformation.CommandListFiles, GetProject(), GetContext());
            }
            else if (this.CommandType == AmazonCommandType.DownloadFile)
            {
                _commandControl.Initialize(CastedTransformation.CommandDownloadFile, GetProject(), GetContext());
            }
            else if (this.CommandType == AmazonCommandType.DownloadFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandDownloadFolder, GetProject(), GetContext());
            }
            else if (this.CommandType == AmazonCommandType.UploadFile)
            {
                _commandControl.Initialize(CastedTransformation.CommandUploadFile, GetProject(), GetContext());
            }
            else if (this.CommandType == AmazonCommandType.UploadFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandUploadFolder, GetProject(), GetContext());
            }
            else if (this.CommandType == AmazonCommandType.DeleteFile)
            {
                _commandControl.Initialize(CastedTransformation.CommandDeleteFile, GetProject(), GetContext());
            }

            _commandControl.LoadValues();

            _commandControl.AddChangeHandler(new Action<EventArgs>(OnChildChanged));
        }


        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCommandControl();
            // Notify the context only after the new child editor is in place.
            GetContext().TransformationCommandTypeSelectionChanged();
        }


        public AmazonCommandType CommandType
        {
            // Reads the combo box selection, not the stored transformation, so it shows what the
            // user has picked but not yet applied.
            get { return this.cboCommandType.SelectedEnumValue<AmazonCommandType>(); }
            set { this.cboCommandType.SelectedValue = value; }
        }
    }
}
