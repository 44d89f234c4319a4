/*
 * Edits an ExportExcelAction, using the same load, compare and apply cycle as the other action
 * editors. The export mode drives most of the form. Its setter re-initializes the combo with the
 * handler detached. For Replace, the setter lists the target workbook's worksheet and range names
 * as choices, hides and clears the named range, and switches the label and the file dialog. Errors
 * while listing names are shown in lblMsgFile instead of being thrown, so the worksheet name can
 * still be typed by hand. The file-exists option is shown, compared and applied only in Create
 * mode.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Import;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ExportExcelTransformationControl.xaml
    /// </summary>
    internal partial class ExportExcelActionControl : ActionEditorBase
    {
        /// <summary>
        /// The selector items are loaded from the enum first, because FileExistsAction casts
        /// between enum values and selector indexes.
        /// </summary>
        public ExportExcelActionControl()
        {
            InitializeComponent();
            Loaded += control_Loaded;
            rsFileExistsAction.LoadEnumItems<FileExistsOptionWithRename>();
        }

        private void control_Loaded(object sender, EventArgs e)
        {
            // The open button receives the project, the module and the first input once the
            // control has loaded.
            ctlFileName.ShowOpenButton(ResourceStrings.Lookup(1419656241), GetProject(), GetModule(), GetFirstInput(), null);
        }

        public ExportExcelAction CastedTransformation
        {
            // Reads the Action property and casts it, so an action of any other type throws
            // InvalidCastException.
            get { return (ExportExcelAction)Action; }
        }

        public override void ShowPropertiesOverride()
        {
            FileName = CastedTransformation.FileName.Clone();
            WorksheetName = CastedTransformation.WorksheetName.Clone();
            CreateNamedRange = CastedTransformation.CreateNamedRange;
            // The range name is edited as a plain string from the stored value's Value. Apply and
            // the change list wrap it back into TypifiedText of type Text.
            RangeName = CastedTransformation.RangeName.Value;
            // ExportMode here still holds the combo's earlier selection, not the stored one. The
            // ExportMode setter on the next line lists the worksheets again itself when the stored
            // mode is Replace.
            if (ExportMode == ExcelExportMode.Replace) ShowWorksheets();
            // The export mode is assigned after the file name, worksheet name and range fields.
            // Its setter reads the file name to list worksheets, and in Replace mode
            // it clears the named range and changes the worksheet-name type.
            ExportMode = CastedTransformation.ExportMode;
            // The file-exists action is only loaded for Create, the only mode in which its controls
            // are shown.
            if (ExportMode == ExcelExportMode.Create) FileExistsAction = CastedTransformation.FileExistsOption;
            // Runs after the ExportMode setter so that the file-exists controls follow the mode
            // that was just loaded.
            SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            ctlFileName.Focus();
        }

        /// <summary>
        /// The range name is compared only by its string Value. A stored range name of another
        /// TypifiedTextType with the same text is therefore not reported as a change.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (ExportMode != CastedTransformation.ExportMode) propertyChanges.Add(ResourceStrings.Lookup(1419642745), CastedTransformation.ExportMode, ExportMode);
            if (ExportMode == ExcelExportMode.Create && FileExistsAction != CastedTransformation.FileExistsOption) propertyChanges.Add(ResourceStrings.Lookup(1419665189), CastedTransformation.FileExistsOption, FileExistsAction);
            if (!FileName.Equals(CastedTransformation.FileName)) propertyChanges.Add(ResourceStrings.Lookup(1419656565), CastedTransformation.FileName, FileName);
            if (!WorksheetName.Equals(CastedTransformation.WorksheetName)) propertyChanges.Add(ResourceStrings.Lookup(1419642632), CastedTransformation.WorksheetName, WorksheetName);
            if (CreateNamedRange != CastedTransformation.CreateNamedRange) propertyChanges.Add(ResourceStrings.Lookup(1419642652), CastedTransformation.CreateNamedRange, CreateNamedRange);
            if (RangeName != CastedTransformation.RangeName.Value) propertyChanges.Add(ResourceStrings.Lookup(1419642677), CastedTransformation.RangeName, new TypifiedText(RangeName, TypifiedTextType.Text));
        }

        /// <summary>
        /// RangeName is written even when no named range is created. In that case the
        /// CreateNamedRange setter has already cleared the text box, so the stored range name is
        /// cleared too.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.ExportMode = ExportMode;
            CastedTransformation.FileName = FileName;
            CastedTransformation.WorksheetName = WorksheetName;
            CastedTransformation.CreateNamedRange = CreateNamedRange;
            CastedTransformation.RangeName = new TypifiedText(RangeName, TypifiedTextType.Text);
            if (ExportMode == ExcelExportMode.Create) CastedTransformation.FileExistsOption = FileExistsAction;
        }

        public override bool Validate()
        {
            // Checks run in this order: file name, worksheet editor, the worksheet naming rule for
            // modes other than Replace, then the range name if one is requested. Each failure
            // focuses the editor concerned, shows the error where this method does so itself, and
            // returns false.
            if (!ctlFileName.Validate(null, null)) return false;

            // worksheet name
            if (!ctlWorksheetName.Validate("Worksheet name", null)) return false;
            if (ExportMode != ExcelExportMode.Replace)
            {
                // The worksheet name is resolved against the project parameters first, so the rule
                // checks the actual name rather than the typed expression or parameter.
                string msg = ExportExcelAction.ValidateWorksheetName(WorksheetName.GetTextValue(GetProject().Parameters));
                if (!string.IsNullOrEmpty(msg))
                {
                    ctlWorksheetName.FocusEditor();
                    MessageService.ShowError(msg, null);
                    return false;
                }
            }

            // named range
            if (CreateNamedRange)
            {
                if (!ValidationHelper.ValidateTextBox(txtRangeName, "Named range", false, null, true)) return false;
                string msg = ExportExcelAction.ValidateRangeName(RangeName);
                if (!string.IsNullOrEmpty(msg))
                {
                    txtRangeName.Focus();
                    MessageService.ShowError(msg, null);
                    return false;
                }
            }

            return true;
        }

        public override bool ValidateRelativePath()
        {
            return ctlFileName.ValidateRelativePath();
        }

        /// <summary>
        /// The worksheet list is refreshed only in Replace mode, the only mode in which it is
        /// loaded.
        /// </summary>
        private void ctlFileName_ValueChanged(object sender, EventArgs e)
        {
            if (ExportMode == ExcelExportMode.Replace) ShowWorksheets();
        }

        private void cboExportMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passing the combo's own selection through the setter applies the mode-dependent
            // layout. Because the setter detaches this handler, re-initializing the combo does not
            // call back into it.
            ExportMode = cboExportMode.SelectedEnumValue<ExcelExportMode>();
            SetVisibilityOfControls();
        }

        private void chkCreateNamedRange_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Goes through the setter so that the range text box is enabled when checked, or
            // disabled and cleared when unchecked.
            CreateNamedRange = chkCreateNamedRange.IsChecked.Value;
        }

        /// <summary>
        /// Resolves the file path with the project and module parameters. A blank path passes null
        /// choices and hides the message. Otherwise the workbook is opened, its worksheet and range
        /// names are read, and the driver is disposed in finally even if reading throws.
        /// </summary>
        private void ShowWorksheets()
        {
            try
            {
                List<string> names = null;
                string path = CSContracts.Util.MorphUtil.GetTypifiedPathValue(FileName, GetProject(), GetModule().Parameters, true);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    ExcelImportDriver driver = ExcelImportDriverFactory.OpenFile(path, CancellationToken.None);
                    try
                    {
                        names = driver.GetWorksheetAndRangeNames(CancellationToken.None);
                    }
                    finally
                    {
                        driver.Dispose();
                    }
                }
                ctlWorksheetName.SetChoices(names);
                lblMsgFile.Text = null;
                WpfUtil.SetVisibility(false, lblMsgFile);
            }
            catch (Exception ex)
            {
                // Open-file and wrong-format errors keep their own message, and other exceptions
                // get a prefix. For example, a message "Cannot open file" becomes "Cannot open
                // file. You can still manually enter the worksheet's name."
                string msg = ex is OpenFileException || ex is WrongFileFormatException ? ex.Message : "An unexpected exception ocurred: " + ex.Message;
                msg = StringUtil.AppendIfNotEndsWith(msg, ".", false) + " You can still manually enter the worksheet's name.";

                // On failure the choice list is emptied, so names from an earlier file are not
                // offered.
                ctlWorksheetName.SetChoices(new string[] { });
                lblMsgFile.Text = msg;
                WpfUtil.SetVisibility(true, lblMsgFile);
            }

            // Container may be null, in which case the resize is skipped; the same holds in the
            // other methods.
            Container?.Resize();
        }

        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(ExportMode == ExcelExportMode.Create, tbFileExistsAction, rsFileExistsAction);
            Container?.Resize();
        }

        #region Properties

        private ExcelExportMode ExportMode
        {
            get { return cboExportMode.SelectedEnumValue<ExcelExportMode>(); }
            set
            {
                // The handler is detached so that Initialize does not raise
                // cboExportMode_SelectionChanged and re-enter this setter. It is reattached before
                // the resize at the end.
                cboExportMode.SelectionChanged -= cboExportMode_SelectionChanged;
                cboExportMode.Initialize(value);
                // Only Replace counts as writing to an existing worksheet; all other modes are
                // treated as creating a new one.
                bool toExisting = value == ExcelExportMode.Replace;
                if (toExisting)
                    ShowWorksheets();
                else
                {
                    WpfUtil.SetVisibility(false, lblMsgFile);
                }
                WpfUtil.SetVisibility(!toExisting, chkCreateNamedRange, tbRangeName, txtRangeName);
                tbWorksheetName.Text = toExisting ? "Existing worksheet:" : "New worksheet:";
                if (toExisting)
                {
                    // Replace clears the named range; because the check box is hidden in this
                    // mode, it could not be changed afterwards.
                    CreateNamedRange = false;
                    RangeName = string.Empty;
                }
                // Both branches change an Expression type to Text. They differ only in which label
                // the worksheet editor selects.
                if (toExisting)
                {
                    // apply default type for selecting by name
                    if (WorksheetName.Type == TypifiedTextType.Expression)
                        WorksheetName.Type = TypifiedTextType.Text;

                    ctlWorksheetName.SelectLiteralLabel();
                }
                else
                {
                    // apply default type for creation
                    if (WorksheetName.Type == TypifiedTextType.Expression)
                        WorksheetName.Type = TypifiedTextType.Text;

                    ctlWorksheetName.SelectParameterLabel();
                }
                // Modes other than Replace choose the file through a save dialog; Replace uses the
                // open dialog.
                ctlFileName.UseSaveDialog = !toExisting;
                cboExportMode.SelectionChanged += cboExportMode_SelectionChanged;
                Container?.Resize();
            }
        }

        private TypifiedPath FileName
        {
            get { return ctlFileName.TypifiedPath; }
            set { ctlFileName.TypifiedPath = value; }
        }

        private TypifiedText WorksheetName
        {
            get { return ctlWorksheetName.TypifiedText; }
            set { ctlWorksheetName.TypifiedText = value; }
        }

        private bool CreateNamedRange
        {
            get { return chkCreateNamedRange.IsChecked.Value; }
            // Unchecking clears the range text, so a name typed before unchecking is lost and not
            // restored by checking again.
            set
            {
                chkCreateNamedRange.IsChecked = value;
                if (value)
                    txtRangeName.IsEnabled = true;
                else
                {
                    txtRangeName.IsEnabled = false;
                    txtRangeName.Text = null;
                }
            }
        }

        private string RangeName
        {
            get { return txtRangeName.Text; }
            set { txtRangeName.Text = value; }
        }

        /// <summary>
        /// Like the delimited-text editor, this relies on the selector items following the enum's
        /// numeric values, since the enum is cast to and from the selector index.
        /// </summary>
        private FileExistsOptionWithRename FileExistsAction
        {
            get { return (FileExistsOptionWithRename)rsFileExistsAction.SelectedIndex; }
            set { rsFileExistsAction.SelectedIndex = (int)value; }
        }

        #endregion
    }
}
