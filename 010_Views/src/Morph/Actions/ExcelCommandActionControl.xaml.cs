using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Excel.Import;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Control for editing the properties of an action.
    /// </summary>
    internal partial class ExcelCommandActionControl : ActionEditorBase
    {

        #region Fields

        /// <summary>
        /// Only one command control is in the grid at a time; LoadCommandControl removes the
        /// previous one before creating the next. Null for a command type without a control.
        /// </summary>
        private ExcelCommandEditor _commandControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a control instance.
        /// </summary>
        public ExcelCommandActionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action that this control is bound to.
        /// </summary>
        public ExcelCommandAction CastedAction
        {
            get { return (ExcelCommandAction)Action; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets called before the Show() method runs and displays the
        /// properties of the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {

            // A clone, so edits in the path control don't touch the action's own path before Apply.
            FilePath = CastedAction.FileName.Clone();

            // Show the command control
            if (
                _commandControl == null ||
                CommandType != CastedAction.CommandType)
            {
                this.cboCommandType.Initialize(
                    this.CastedAction.CommandType, null);
                this.LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }

        }

        /// <summary>
        /// Sets the focus of the control when it is displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        /// <summary>
        /// A relative path needs a saved project.
        /// </summary>
        public override bool ValidateRelativePath()
        {
            return ctlFilePath.ValidateRelativePath();
        }

        /// <summary>
        /// Get the set of changes to the action's properties.
        /// </summary>
        /// <param name="propertyChanges"></param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {

            if (!this.FilePath.Equals(CastedAction.FileName))
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.FileName),
                    CastedAction.FileName,
                    this.FilePath);
            }

            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(
                    nameof(CastedAction.CommandType),
                    CastedAction.CommandType,
                    CommandType);
            }

            // Null when the command type matched none of the branches in LoadCommandControl.
            _commandControl?.GetPropertyChanges(propertyChanges);

        }

        /// <summary>
        /// Applies the changes to the action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.FileName = this.FilePath;
            CastedAction.CommandType = this.CommandType;
            // A command type without a command control keeps the command the type selects.
            if (_commandControl != null)
            {
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the names of the worksheets of the file; none when the file cannot be read.
        /// </summary>
        private async Task<List<string>> LoadWorksheetNamesAsync()
        {
            string fileName = FilePath.SafeGetAbsolutePathValue(
                GetProject(), GetModule().Parameters, GetFirstInput());
            if (String.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return new List<string>();
            }

            try
            {
                return await Task.Run(() =>
                {
                    using (var excelFile = ExcelImportDriverFactory.OpenFile(fileName, CancellationToken.None))
                    {
                        return excelFile.GetWorksheetNames(CancellationToken.None);
                    }
                });
            }
            catch
            {
                // A file that cannot be opened offers no names to pick from.
                return new List<string>();
            }
        }

        /// <summary>
        /// Called when the file path has been changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void ctlFilePath_TypifiedPathChanged(
            object sender,
            EventArgs e)
        {
            // The command control lists the worksheets of the new file.
            if (!this.isRefreshing)
            {
                _commandControl?.RefreshWorksheetNames();
            }
        }

        /// <summary>
        /// Loads the appropriate command control based on the command type.
        /// </summary>
        private void LoadCommandControl()
        {

            // Destroy the existing one, if appropriate
            if (_commandControl != null)
            {
                _commandControl.StopWatchingContent();
                grid.Children.Remove(_commandControl);
                _commandControl = null;
            }

            // Instantiate the control
            if (this.CommandType == ExcelCommandType.ListSheetsRanges)
            {
                _commandControl = new ExcelListSheetsRangesEditor(
                    this.CastedAction.CommandListSheetsRanges);
            }
            else if (this.CommandType == ExcelCommandType.RunVbaMacro)
            {
                _commandControl = new ExcelCommandRunVbaMacroControl(
                    this.CastedAction.CommandRunVbaMacro);
            }
            else if (this.CommandType == ExcelCommandType.RenameSheet)
            {
                _commandControl = new ExcelCommandRenameSheetControl(
                    this.CastedAction.CommandRenameSheet);
            }
            else if (this.CommandType == ExcelCommandType.DeleteSheet)
            {
                _commandControl = new DeleteSheetView(
                    this.CastedAction.CommandDeleteSheet);
            }
            else if (this.CommandType == ExcelCommandType.RecalculateWorkbook)
            {
                _commandControl = new ExcelCommandRecalculateWorkbookUserControl(
                    this.CastedAction.CommandRecalculateWorkbook);
            }

            // Null when the command type matched none of the branches.
            if (_commandControl == null)
            {
                return;
            }

            // Add the control
            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);
            _commandControl.SetActionContainer(Container);
            // Set before the properties are shown: showing them lists the worksheets.
            _commandControl.SetWorksheetNamesLoader(LoadWorksheetNamesAsync);
            _commandControl.ShowProperties();
            _commandControl.OnPropertiesLoaded();
            _commandControl.StartWatchingContent(RaisePropertyChanged);
        }

        /// <summary>
        /// Called when the command type has changed.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments</param>
        private void cboCommandType_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.isRefreshing)
            {
                this.LoadCommandControl();
                Container.Resize();
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// The path of the spreadsheet file.
        /// </summary>
        private TypifiedPath FilePath
        {
            get { return ctlFilePath.TypifiedPath; }
            set { ctlFilePath.SetTypifiedPathWithColumnNames(value, GetFirstInput()); }
        }

        /// <summary>
        /// The command type.
        /// </summary>
        private ExcelCommandType CommandType
        {
            get { return cboCommandType.SelectedEnumValue<ExcelCommandType>(); }
            set { cboCommandType.SelectedValue = value; }
        }

        #endregion

    }

}
