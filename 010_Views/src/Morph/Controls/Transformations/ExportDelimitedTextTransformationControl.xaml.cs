/*
 * Edits the settings of an ExportDelimitedTextTransformation through child controls.
 * ShowPropertiesOverride copies each stored value into a control, and the private properties below
 * read and write those controls. GetPropertyChangesOverride lists every value that differs from
 * the stored action, and Apply writes the values back. The encoding, separator and combo handlers
 * are detached while values load and are reattached afterwards, so SetVisibilityOfControls runs
 * once at the end. The BOM flag is compared and applied only when the encoding can write a BOM,
 * and the file-exists action only in ExportToNew mode; these match the conditions under which
 * their controls are visible.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ExportDelimitedTextTransformationControl.xaml
    /// </summary>
    internal partial class ExportDelimitedTextTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// The file-exists selector's items are loaded here, before any ShowPropertiesOverride
        /// call, because the FileExistsAction property maps enum values straight to selector
        /// indexes.
        /// </summary>
        public ExportDelimitedTextTransformationControl()
        {
            InitializeComponent();
            // The open button for the file name is set up once the control has loaded, with the
            // project from GetProject() passed in.
            Loaded += control_Loaded;
            rsFileExistsAction.LoadEnumItems<FileExistsActionWithRename>();
        }

        private void control_Loaded(object sender, EventArgs e)
        {
            ctlFileName.ShowOpenButton(ResourceStrings.Lookup(1419656241), GetProject(), null);
        }

        /// <summary>
        /// Casts GetAction() on every access, so an action of any other type throws
        /// InvalidCastException here.
        /// </summary>
        public ExportDelimitedTextTransformation CastedTransformation
        {
            get { return (ExportDelimitedTextTransformation)GetAction(); }
        }

        public override void ShowPropertiesOverride()
        {
            // Detaching first keeps the assignments below from running SetVisibilityOfControls or
            // resizing the window while only some of the values are loaded.
            ctlEncoding.RemoveEncodingChangedHandler(ctlEncoding_PropertyChanged);
            ctlSeparator.RemoveChangedListener(ctlSeparator_PropertyChanged);
            cboWrapTextMode.SelectionChanged -= cboWrapTextMode_SelectionChanged;
            cboExportFileMode.SelectionChanged -= cboExportFileMode_SelectionChanged;

            FileName = CastedTransformation.FileName.Clone();
            Encoding = CastedTransformation.Encoding.Clone();
            // The BOM flag is always loaded, so the check box shows the stored value even when the
            // encoding cannot write a BOM.
            DontWriteBom = CastedTransformation.DontWriteBom;
            // The separator control is limited to field separator types before the stored
            // separator is assigned to it.
            ctlSeparator.SetSeparatorTypes(TextSeparatorType.Field);
            Separator = CastedTransformation.Separator.Clone();
            // Decimal separator, wrap mode and export mode have no property setters, so their
            // combos are initialized directly with the stored enum values.
            cboDecimalSeparator.Initialize(CastedTransformation.DecimalSeparator);
            cboWrapTextMode.Initialize(CastedTransformation.WrapTextMode);
            DontWriteColumnHeaders = CastedTransformation.DontWriteColumnHeaders;
            PreserveFormatting = CastedTransformation.PreserveFormatting;
            cboExportFileMode.Initialize(CastedTransformation.ExportFileMode);
            FileExistsAction = CastedTransformation.FileExistsAction;

            ctlEncoding.AddEncodingChangedHandler(ctlEncoding_PropertyChanged);
            ctlSeparator.AddChangedListener(ctlSeparator_PropertyChanged);
            cboWrapTextMode.SelectionChanged += cboWrapTextMode_SelectionChanged;
            cboExportFileMode.SelectionChanged += cboExportFileMode_SelectionChanged;

            // This runs once after loading because the change handlers were off until then.
            SetVisibilityOfControls();
        }

        public override void SetInitialFocus()
        {
            ctlFileName.Focus();
        }

        /// <summary>
        /// Adds one entry per changed setting, as label, stored value and edited value. Objects are
        /// compared with Equals, and enums and flags with !=. For example, if the mode changes from
        /// ExportToNew to another mode and the file-exists action also changes, only the mode
        /// change is listed, because the last check requires ExportToNew.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!FileName.Equals(CastedTransformation.FileName)) propertyChanges.Add(ResourceStrings.Lookup(1419656565), CastedTransformation.FileName, FileName);
            if (!Encoding.Equals(CastedTransformation.Encoding)) propertyChanges.Add(ResourceStrings.Lookup(1419642383), CastedTransformation.Encoding, Encoding);
            if (Encoding.CanWriteBom && DontWriteBom != CastedTransformation.DontWriteBom) propertyChanges.Add(ResourceStrings.Lookup(1419642392), CastedTransformation.DontWriteBom, DontWriteBom);
            if (!Separator.Equals(CastedTransformation.Separator)) propertyChanges.Add(ResourceStrings.Lookup(1419642413), CastedTransformation.Separator, Separator);
            if (DecimalSeparator != CastedTransformation.DecimalSeparator) propertyChanges.Add(ResourceStrings.Lookup(1419643893), CastedTransformation.DecimalSeparator, DecimalSeparator);
            if (WrapTextMode != CastedTransformation.WrapTextMode) propertyChanges.Add(ResourceStrings.Lookup(1419642429), CastedTransformation.WrapTextMode, WrapTextMode);
            if (DontWriteColumnHeaders != CastedTransformation.DontWriteColumnHeaders) propertyChanges.Add(ResourceStrings.Lookup(1419642578), CastedTransformation.DontWriteColumnHeaders, DontWriteColumnHeaders);
            if (PreserveFormatting != CastedTransformation.PreserveFormatting) propertyChanges.Add(ResourceStrings.Lookup(1419642605), CastedTransformation.PreserveFormatting, PreserveFormatting);
            if (ExportFileMode != CastedTransformation.ExportFileMode) propertyChanges.Add(ResourceStrings.Lookup(1419642500), CastedTransformation.ExportFileMode, ExportFileMode);
            if (ExportFileMode == ExportFileMode.ExportToNew && FileExistsAction != CastedTransformation.FileExistsAction) propertyChanges.Add(ResourceStrings.Lookup(1419665189), CastedTransformation.FileExistsAction, FileExistsAction);
        }

        /// <summary>
        /// Uses the same conditions as the change list. When the encoding cannot write a BOM, the
        /// stored DontWriteBom is left unchanged, so that value reappears if a BOM-capable encoding
        /// is chosen later.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.FileName = FileName;
            CastedTransformation.Encoding = Encoding;
            if (Encoding.CanWriteBom) CastedTransformation.DontWriteBom = DontWriteBom;
            CastedTransformation.Separator = Separator;
            CastedTransformation.DecimalSeparator = DecimalSeparator;
            CastedTransformation.WrapTextMode = WrapTextMode;
            CastedTransformation.DontWriteColumnHeaders = DontWriteColumnHeaders;
            CastedTransformation.PreserveFormatting = PreserveFormatting;
            CastedTransformation.ExportFileMode = ExportFileMode;
            if (ExportFileMode == ExportFileMode.ExportToNew) CastedTransformation.FileExistsAction = FileExistsAction;
        }

        /// <summary>
        /// Only the file name and the separator are checked, in that order, and the first failure
        /// stops validation.
        /// </summary>
        public override bool Validate()
        {
            if (!ctlFileName.Validate(null, null)) return false;
            if (!ctlSeparator.Validate()) return false;
            return true;
        }

        public override bool ValidateRelativePath()
        {
            return ctlFileName.ValidateRelativePath();
        }

        /// <summary>
        /// The BOM check box appears only for encodings that can write a BOM, lblWrapNothing only
        /// for DoNotWrap, and the file-exists label and selector only for ExportToNew. The window
        /// size is then re-evaluated for the changed set of visible rows.
        /// </summary>
        private void SetVisibilityOfControls()
        {
            WpfUtil.SetVisibility(Encoding.CanWriteBom, chkDontWriteBom);
            WpfUtil.SetVisibility(WrapTextMode == WrapTextMode.DoNotWrap, lblWrapNothing);
            WpfUtil.SetVisibility(ExportFileMode == ExportFileMode.ExportToNew, tbFileExistsAction, rsFileExistsAction);
            GetContext().ReevaluateWindowSize();
        }

        private void ctlEncoding_PropertyChanged(object sender, EventArgs e)
        {
            SetVisibilityOfControls();
            GetContext().ReevaluateWindowSize();
        }

        /// <summary>
        /// A separator change affects only the layout size and not which controls are visible.
        /// </summary>
        private void ctlSeparator_PropertyChanged(object sender, EventArgs e)
        {
            GetContext().ReevaluateWindowSize();
        }

        private void cboWrapTextMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        private void cboExportFileMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisibilityOfControls();
        }

        #region Properties

        private TypifiedPath FileName
        {
            get { return ctlFileName.TypifiedPath; }
            set { ctlFileName.TypifiedPath = value; }
        }

        private TextSeparator Separator
        {
            get { return ctlSeparator.GetSeparator(); }
            set { ctlSeparator.SetSeparator(value); }
        }

        private TextEncoding Encoding
        {
            get { return ctlEncoding.GetEncoding(); }
            set { ctlEncoding.SetEncoding(value); }
        }

        /// <summary>
        /// IsChecked.Value throws InvalidOperationException if the check box is ever left in its
        /// null (indeterminate) state; the same applies to the other check box properties.
        /// </summary>
        private bool DontWriteBom
        {
            get { return chkDontWriteBom.IsChecked.Value; }
            set { chkDontWriteBom.IsChecked = value; }
        }

        private DecimalSeparator DecimalSeparator
        {
            get { return cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>(); }
        }

        private ExportFileMode ExportFileMode
        {
            get { return cboExportFileMode.SelectedEnumValue<ExportFileMode>(); }
        }
        
        private WrapTextMode WrapTextMode
        {
            get { return cboWrapTextMode.SelectedEnumValue<WrapTextMode>(); }
        }

        private bool DontWriteColumnHeaders
        {
            get { return chkDontWriteColumnHeaders.IsChecked.Value; }
            set { chkDontWriteColumnHeaders.IsChecked = value; }
        }

        private bool PreserveFormatting
        {
            get { return chkPreserveFormatting.IsChecked.Value; }
            set { chkPreserveFormatting.IsChecked = value; }
        }

        /// <summary>
        /// The enum value is used directly as the selector index, so this relies on the items
        /// loaded in the constructor following the enum's numeric values.
        /// </summary>
        private FileExistsActionWithRename FileExistsAction
        {
            get { return (FileExistsActionWithRename)rsFileExistsAction.SelectedIndex; }
            set { rsFileExistsAction.SelectedIndex = (int)value; }
        }

        #endregion
    }
}
