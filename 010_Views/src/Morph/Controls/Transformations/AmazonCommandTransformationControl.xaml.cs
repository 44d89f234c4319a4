/*
 * Edits a command action with a command-type combo box and a child editor that is swapped in for
 * the chosen type. ShowPropertiesOverride and the combo's SelectionChanged handler both go through
 * LoadCommandControl. It removes the previous child, builds and places the new one, fills it from
 * the action's matching command object, and then hooks its change notifications to
 * RaisePropertyChanged. Change listing, Apply and Dispose are passed on to whichever child is
 * current, and are skipped when the chosen type has no child editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for AmazonCommandTransformationControl.xaml
    /// </summary>
    internal partial class AmazonCommandActionControl : ActionEditorBase
    {
        /// <summary>
        /// Holds the child editor for the selected type; null before the first load and whenever
        /// the type has no editor. It is replaced and disposed in LoadCommandControl and disposed
        /// in Dispose.
        /// </summary>
        private AmazonCommandControlBase _commandControl;


        public AmazonCommandActionControl()
        {
            InitializeComponent();
        }


        public AmazonCommandAction CastedTransformation
        {
            get { return (AmazonCommandAction)Action; }
        }


        public override void ShowPropertiesOverride()
        {
            // The handler is detached while the combo is filled from the action, so any selection
            // change raised by Initialize does not reach cboCommandType_SelectionChanged and load
            // the child a second time.
            cboCommandType.SelectionChanged -= this.cboCommandType_SelectionChanged;

            // A full reload happens on the first show, when there is no child yet, or when the
            // combo's type differs from the stored one; otherwise the existing child only
            // refreshes its values. A type without an editor keeps _commandControl null, so it
            // takes the reload path on every show.
            if (_commandControl == null || CommandType != CastedTransformation.CommandType)
            {
                cboCommandType.Initialize(CastedTransformation.CommandType);
                LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }

            cboCommandType.SelectionChanged += this.cboCommandType_SelectionChanged;
        }


        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }


        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (CommandType != CastedTransformation.CommandType)
            {
                propertyChanges.AddItem(nameof(CastedTransformation.CommandType), CastedTransformation.CommandType, CommandType);
            }

            if (_commandControl != null)
            {
                // The child adds the changes to its own command's fields to the same collection.
                _commandControl.GetPropertyChanges(propertyChanges);
            }
        }


        public override void Apply()
        {
            // The type is stored first; the child then writes back its values, and its command
            // object becomes the action's Command.
            CastedTransformation.CommandType = CommandType;
            // A command type without an editor (ListFiles) keeps the command the type selects.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedTransformation.Command = _commandControl.GetCommand();
            }
        }


        public override void Dispose()
        {
            _commandControl?.Dispose();
        }


        private void LoadCommandControl()
        {
            if (_commandControl != null)
            {
                // Watching stops before the old editor leaves the grid, so its later changes no
                // longer call RaisePropertyChanged. The field is then cleared so that a type
                // without an editor leaves nothing behind.
                _commandControl.StopWatching();
                grid.Children.Remove(_commandControl);
                _commandControl.Dispose();
                _commandControl = null;
            }

            // A command type with no branch here (ListFiles: no built editor edits it) leaves
            // _commandControl null.
            if (this.CommandType == AmazonCommandType.ListFolders)
            {
                // This chain and the Initialize chain below test the same types in the same order.
                // A type added to one must be added to the other, or its editor is created but
                // never given its command.
                _commandControl = new AmazonListFoldersEditor();
            }
            else if (this.CommandType == AmazonCommandType.DownloadFile)
            {
                _commandControl = new AmazonS3DownloadFileControl();
            }
            else if (this.CommandType == AmazonCommandType.DownloadFolder)
            {
                _commandControl = new AmazonCommandDownloadFolderControl();
            }
            else if (this.CommandType == AmazonCommandType.UploadFile)
            {
                _commandControl = new UploadFileCommandPage();
            }
            else if (this.CommandType == AmazonCommandType.UploadFolder)
            {
                _commandControl = new AmazonCommandUploadFolderControl();
            }
            else if (this.CommandType == AmazonCommandType.DeleteFile)
            {
                _commandControl = new AmazonDeleteFilePage();
            }
            else if (this.CommandType == AmazonCommandType.CreateFolder)
            {
                _commandControl = new AmazonCreateFolderControl();
            }
            else if (this.CommandType == AmazonCommandType.CopyFolder)
            {
                _commandControl = new AmazonCopyFolderCommandControl();
            }
            else if (this.CommandType == AmazonCommandType.DeleteFolder)
            {
                _commandControl = new AmazonDeleteFolderEditor();
            }

            if (_commandControl == null)
            {
                return;
            }

            // Every command type places its editor at the same grid position, and it is added
            // before it is initialized.
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);

            if (this.CommandType == AmazonCommandType.ListFolders)
            {
                // Each editor edits the action's own command object for its type, such as
                // CommandListFolders for ListFolders, together with the project and the container.
                _commandControl.Initialize(CastedTransformation.CommandListFolders, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.DownloadFile)
            {
                _commandControl.Initialize(CastedTransformation.CommandDownloadFile, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.DownloadFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandDownloadFolder, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.UploadFile)
            {
                _commandControl.Initialize(CastedTransformation.CommandUploadFile, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.UploadFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandUploadFolder, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.DeleteFile)
            {
                _commandControl.Initialize(CastedTransformation.CommandDeleteFile, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.CreateFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandCreateFolder, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.CopyFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandCopyFolder, GetProject(), Container);
            }
            else if (this.CommandType == AmazonCommandType.DeleteFolder)
            {
                _commandControl.Initialize(CastedTransformation.CommandDeleteFolder, GetProject(), Container);
            }

            _commandControl.ShowProperties();

            // Watching starts last, so the initial fill above is not reported through
            // RaisePropertyChanged.
            _commandControl.StartWatching(RaisePropertyChanged);
        }


        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only outside ShowPropertiesOverride, which detaches this handler while it sets
            // the combo.
            LoadCommandControl();
            // The container is resized only after the new child editor is in place.
            Container?.Resize();
        }


        public AmazonCommandType CommandType
        {
            // Gives the current combo selection, which can differ from the action's stored
            // CommandType until Apply runs.
            get { return this.cboCommandType.SelectedEnumValue<AmazonCommandType>(); }
            set { this.cboCommandType.SelectedValue = value; }
        }
    }
}
