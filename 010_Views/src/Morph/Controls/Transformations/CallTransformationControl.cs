/*
 * A WPF editor for a call transformation that points at an external project file, chooses a call
 * mode, picks a result table and maps parameters. ShowPropertiesOverride fills the controls from
 * the stored transformation, Apply writes them back, Validate checks them, and
 * GetPropertyChangesOverride records each difference as an old/new pair. The loaded external
 * project in _project is shared state: it is null when the path is empty or unreadable, and the
 * result-table list, parameter list, notes, prevalidation text and add button all read it. The
 * steps after a path change must run in order: LoadProject first, then PreValidate,
 * InitializeResultTableComboBox and ShowParameters, and only then is _prevProjectFileName updated.
 */
namespace Morph.Controls.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Views;

    /// <summary>
    /// Control for editing a CallTransformation.
    /// </summary>
    internal partial class CallTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// External project read by LoadProject, or null when the path is empty or reading it
        /// threw; every consumer treats null as having no knowledge of the called project.
        /// </summary>
        Project _project;
        /// <summary>
        /// ShowParameters compares this with the current path, so it must still hold the old path
        /// while ShowParameters runs and be updated only afterwards.
        /// </summary>
        TypifiedPath _prevProjectFileName;   // We use this to detect whether ProjectFileName has really changed between invocations of ctlProjectFileName_ValueOrTypeChanged

        public CallTransformationControl()
            : base()
        {
            this.InitializeComponent();

            // Row controls such as the parameter-name combo boxes exist only once the generator
            // reports ContainersGenerated, so they are filled from that handler rather than here.
            ctlParameters.ItemContainerGenerator.StatusChanged += new EventHandler(ctlParameters_ItemContainerGenerator_StatusChanged);

            //ItemContainerGenerator.StatusChanged doesn't fire again when items are deleted. When that happens, we have to do things anyways in ctlParameters_CollectionChanged
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlParameters.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ctlParameters_CollectionChanged);
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the path control an open button whose callback is OpenProject.
            ctlProjectFileName.ShowOpenButton("Open the external Morph script inside Morph", this.GetProject(), OpenProject);
        }

        public Morph.CSContracts.Transformations.CallTransformation CastedTransformation
        {
            // The cast throws if the edited action is not a CallTransformation.
            get { return (Morph.CSContracts.Transformations.CallTransformation)this.GetAction(); }
        }

        /// <summary>
        /// Shows the properties of the active document's transformation.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // _project must be loaded before PreValidate, InitializeResultTableComboBox and
            // ShowParameters read it. Because _prevProjectFileName is set to the stored path,
            // ShowParameters sees no change and shows the stored parameters instead of rebuilding
            // them.
            LoadProject(this.CastedTransformation.ProjectFileName);
            _prevProjectFileName = this.CastedTransformation.ProjectFileName.Clone();

            // If setting the path raises ctlProjectFileName_ValueOrTypeChanged, that handler
            // returns early because _project was already loaded from the same file.
            this.ProjectFileName = this.CastedTransformation.ProjectFileName.Clone();

            PreValidate();

            this.Mode = this.CastedTransformation.Mode;

            InitializeResultTableComboBox();

            ShowParameters();
        }

        /// <summary>
        /// Applies the properties to the active document's transformation.
        /// </summary>
        public override void Apply()
        {
            this.CastedTransformation.ProjectFileName = this.ProjectFileName;

            this.CastedTransformation.Mode = this.Mode;

            // Only ReturnResultTable keeps a result-table choice; the other modes reset to the
            // default table with no name, so a name chosen earlier is not stored.
            if (this.CastedTransformation.Mode == CallMode.ReturnResultTable)
            {
                this.CastedTransformation.UseDefaultResultTable = this.UseDefaultResultTable;
                if (!this.CastedTransformation.UseDefaultResultTable)
                    this.CastedTransformation.ResultTableName = this.ResultTableName;
                else
                    this.CastedTransformation.ResultTableName = null;
            }
            else
            {
                this.CastedTransformation.UseDefaultResultTable = true;
                this.CastedTransformation.ResultTableName = null;
            }

            // The grid's ItemsSource collection itself is assigned, not a copy built here.
            this.CastedTransformation.Parameters = this.Parameters;
        }

        /// <summary>
        /// Validates the current properties and displays error messages.
        /// </summary>
        /// <returns>True if valid; otherwise, false.</returns>
        public override bool Validate()
        {
            if (!this.ctlProjectFileName.Validate(null, null)) return false;
            // The path is resolved against the current project so it can be compared with that
            // project's own file.
            string projectFileNameOfMorph = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject(), true);
            // The check is skipped when the current project has no file path. The comparison
            // ignores case, so paths differing only in letter case are still treated as the same
            // file.
            if (!string.IsNullOrEmpty(this.GetProject().FilePath) && Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(projectFileNameOfMorph, this.GetProject().FilePath))
            {   // Recursive calls back into the active document would cause an endless loop between the two Morph processes.
                this.ctlProjectFileName.Focus();
                MessageService.ShowError("The external project cannot be the same project as the one that contains this Call transformation.", null);
                return false;
            }

            if (this.Mode == CallMode.ReturnResultTable)
            {
                if (!this.cboResultTable.Validate("Result table", null))
                    return false;
            }

            // Pairs are checked in order, and the first pair with a blank name or value is
            // selected with a hint, after which validation stops.
            foreach (CallParameterPair pair in this.Parameters)
            {
                if (string.IsNullOrWhiteSpace(pair.ParameterName))
                {
                    this.SelectItemByValue(this.ctlParameters, pair, "You must specify a parameter name.");
                    MessageService.ShowError("You must enter a name for each parameter.", null);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(pair.TypifiedText.Value))
                {
                    this.SelectItemByValue(this.ctlParameters, pair, "You must specify a value for the parameter.");
                    MessageService.ShowError("You must enter a value for each parameter.", null);
                    return false;
                }
            }

            // Make sure there are only exactly unique parameter names . We can't rely on combo boxes because they allow entering any value by typing.
            if (!ValidationHelper.ValidateAll(this.Parameters.ParameterNames1, GetFirstParameterNameControl, "Parameter names must be unique.", null))
                return false;

            return true;
        }

        /// <summary>
        /// Gets all changes that were performed in the UI.
        /// </summary>
        /// <param name="propertyChanges"></param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Each property is recorded only when it differs from the stored transformation, with
            // the stored value first and the edited value second.
            if (!this.ProjectFileName.Equals(this.CastedTransformation.ProjectFileName)) propertyChanges.RecordChange("ProjectFileName", this.CastedTransformation.ProjectFileName, this.ProjectFileName);
            if (this.Mode != this.CastedTransformation.Mode) propertyChanges.RecordChange("Mode", this.CastedTransformation.Mode, this.Mode);
            if (this.Mode == CallMode.ReturnResultTable)
            {
                // Result-table settings are compared only in ReturnResultTable mode, and the name
                // only when the default table is not used.
                if (this.UseDefaultResultTable != this.CastedTransformation.UseDefaultResultTable) propertyChanges.RecordChange("UseDefaultResultTable", this.CastedTransformation.UseDefaultResultTable, this.UseDefaultResultTable);
                if (!this.UseDefaultResultTable && this.ResultTableName != this.CastedTransformation.ResultTableName) propertyChanges.RecordChange("ResultTableName", this.CastedTransformation.ResultTableName, this.ResultTableName);
            }
            // Pairs are compared element by element in order with CallParameterPairComparer, so a
            // reordering also counts as a change. A null collection records nothing.
            if (this.Parameters != null && !this.Parameters.SequenceEqual(this.CastedTransformation.Parameters, new Morph.CSContracts.Transformations.CallParameterPairComparer())) propertyChanges.RecordChange("Parameters", this.CastedTransformation.Parameters, this.Parameters);
        }

        /// <summary>
        /// Sets the focus to the initial element displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            this.ctlProjectFileName.Focus();
        }

        private void LoadProject(TypifiedPath fileName)
        {
            // A null or empty path value gives length 0, which leaves _project null without
            // attempting a read.
            if ((fileName.Value?.Length ?? 0) > 0)
                try
                {
                    // Any exception while resolving the path or reading the file leaves _project
                    // null instead of propagating; PreValidate then shows the invalid-name text.
                    string fileNameValue = MorphUtil.GetTypifiedPathValue(fileName, this.GetProject(), true);
                    _project = new Project();
                    _project.ReadFile(fileNameValue);
                }
                catch (Exception)
                {   // File not found, unreadable or broken
                    _project = null;
                }
            else
            {
                _project = null;
            }
        }

        private void ShowParameters()
        {
            // Both paths are resolved the same way and compared case-insensitively, so only a real
            // change of file triggers a rebuild.
            string prevFileName = MorphUtil.SafeGetTypifiedPathValue(_prevProjectFileName, this.GetProject(), true);
            string currFileName = MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject(), true);

            // The rebuild adds one pair per non-calculated parameter of the called project. The
            // value is pre-filled only when the calling project has a parameter of the same name.
            // Example: called parameters A and B, with only B in the calling project, give pairs
            // (A, "") and (B, "B").
            if (_project != null && !StringUtil.AreStringsEqualCaseInsensitive(prevFileName, currFileName))
            {   // Project file name has changed - mismatched custom parameters are to be removed
                this.Parameters = new CallParameterPairCollection();

                foreach (string name in _project.Parameters.ExceptCalculated().Names)
                {
                    string calledName = string.Empty;
                    if (this.GetProject().Parameters.FindByName(name) != null) calledName = name;   // There's a parameter with that name in the calling project
                    this.Parameters.Add(new CallParameterPair(name, calledName));
                }
            }
            else
            {
                // Used when no project is loaded or the path is unchanged, so stored pairs survive
                // an unreadable file.
                this.Parameters = this.CastedTransformation.Parameters.Clone();
            }

            this.tbParameter.Text = "Specify parameter values that override values in the called project.";
            // The extra explanation and the file name are appended only when the called project is
            // known.
            if (_project != null) this.tbParameter.Text += " Parameters that don't exist in the called project are not passed and are shown in grey italic text.\nProject file: " + _project.FileName;

            SetAddButtonAvailability();
            this.GetContext().LayoutUpdateStartBindingAndCurrency();
        }

        private void ShowNote(MissableComboBox cboParameterName1)
        {
            // The pair comes from the combo box's Tag, as in cboParameterName1_SelectionChanged.
            CallParameterPair pair = (CallParameterPair)cboParameterName1.Tag;

            var ctlNote = WpfUtil.FindItemControl<NoteTextBlock>(this.ctlParameters, pair, "ctlNote", true);
            // If the row's note control is not generated yet, only the layout is refreshed.
            if (ctlNote == null)
            {
                this.GetContext().LayoutUpdateStartBindingAndCurrency();
                return;
            }

            // Clearing first means a name that is unknown in the called project hides the note.
            ctlNote.Note = string.Empty;
            if (_project != null)
            {
                Parameter param = _project.Parameters.FindByName(pair.ParameterName);
                if (param != null) ctlNote.Note = param.Note;
            }
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(ctlNote.Note), ctlNote);

            this.GetContext().LayoutUpdateStartBindingAndCurrency();
        }

        private void InitializeResultTableComboBox()
        {
            // This placeholder is always the first entry and is passed as the last argument to
            // every LoadTables and BeginNewTable call below.
            Table autoTable = new Table("(Table in called project)");
            List<Table> list = new List<Table>() { autoTable };

            if (_project == null)
            {
                // Without a project only the placeholder is listed. A stored custom name is still
                // shown through BeginNewTable, with false as its fourth argument.
                if (!this.CastedTransformation.UseDefaultResultTable && !string.IsNullOrEmpty(this.CastedTransformation.ResultTableName))
                    this.cboResultTable.BeginNewTable(list, this.CastedTransformation.ResultTableName, null, false, autoTable);
                else
                    this.cboResultTable.LoadTables(list, autoTable, null, autoTable);
                return;
            }

            // The called project's tables follow the placeholder in their own order.
            list.AddRange(_project.Tables);

            if (this.CastedTransformation.UseDefaultResultTable)
                this.cboResultTable.LoadTables(list, autoTable, null, autoTable);
            else
            {
                if (!string.IsNullOrEmpty(this.CastedTransformation.ResultTableName))
                {
                    // A stored name found among the project's model objects is selected. A name
                    // that is not found is shown through BeginNewTable, with true as its fourth
                    // argument.
                    Table table = _project.ModelObjects.FindTableByKey(this.CastedTransformation.ResultTableName);
                    if (table != null)
                        this.cboResultTable.LoadTables(list, table, null, autoTable);
                    else
                        this.cboResultTable.BeginNewTable(list, this.CastedTransformation.ResultTableName, null, true, autoTable);
                }
                else
                {
                    // With no stored name, the project's declared result table is preselected if
                    // its F# option is not None; otherwise the first table is chosen.
                    Table defaultTable = (_project.ResultTable == Microsoft.FSharp.Core.FSharpOption<Table>.None) ? CollectionChecks.First<Table>(_project.Tables) : _project.ResultTable.Value;
                    this.cboResultTable.LoadTables(list, defaultTable, null, autoTable);
                }
            }
        }

        /// <summary>
        /// Show prevalidation message.
        /// </summary>
        private void PreValidate()
        {
            // True when the project loaded or the path is empty, so the message appears only for a
            // non-empty path that failed to load.
            bool fileSpecified =
                (_project != null) ||
                string.IsNullOrEmpty(this.ProjectFileName.Value);

            this.lblPrevalidation.Text = string.Empty;
            if (!fileSpecified) this.lblPrevalidation.Text = "Invalid file name.";
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation.Text), this.lblPrevalidation);

            this.SetAddButtonAvailability();

            this.GetContext().LayoutUpdateStartBindingAndCurrency();
        }

        /// <summary>
        /// Only allow adding of a pair if there are unused parameters left.
        /// </summary>
        private void SetAddButtonAvailability()
        {
            // Example: a called project with 3 non-calculated parameters and 3 rows disables Add,
            // and removing a row enables it again. With no project, Add stays disabled.
            btnAdd.IsEnabled = (_project != null) && (ctlParameters.Items.Count < _project.Parameters.ExceptCalculated().Count);
        }

        /// <summary>
        /// Gets the names to show as known parameter names in the parameter name combo box. Does not validate the file name.
        /// </summary>        
        public static IEnumerable<string> GetExternalProjectKnownParameterNames(Project proj, string knownParameterName)
        {
            // Without a readable project, the row's own current name is the only option, so an
            // existing name can still be selected.
            if (proj != null) // File exists and can be read
                return proj.Parameters.ExceptCalculated().Names;
            else
                return new string[] { knownParameterName };
        }

        #region Event Handlers

        private void ctlParameters_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Each row's name combo box gets the known names and its current name, and the value
            // editor selects its parameter label.
            if (this.ctlParameters.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                foreach (CallParameterPair pair in ctlParameters.Items)
                {
                    var cboName = WpfUtil.FindItemControl<MissableComboBox>(this.ctlParameters, pair, "cboParameterName1", true);
                    cboName.Initialize(GetExternalProjectKnownParameterNames(_project, pair.ParameterName), pair.ParameterName);

                    var ctlParameterName2 = WpfUtil.FindItemControl<TypifiedParameterEditor>(this.ctlParameters, pair, "ctlParameterName2", true);
                    ctlParameterName2.SelectParameterLabel();
                }
        }

        private void ctlParameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove update the button here. Replacing the whole ItemsSource goes
            // through ShowParameters, which calls SetAddButtonAvailability itself.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                this.SetAddButtonAvailability();
        }

        private void ctlProjectFileName_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // With no project loaded, every notification reloads, because there is no path to
            // compare against.
            if (_project != null)
            {   // Check whether project has really changed (comboboxes are notorious for firing value changed events even when other kinds of values have changed)       
                string fileName = Morph.CSContracts.Util.MorphUtil.SafeGetTypifiedPathValue(this.ProjectFileName, this.GetProject(), true);
                if (Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(_project.FilePath, fileName)) return; // Prevent redundant updates after mode change etc. such as when this event gets fired even though filename hasn't changed.
            }

            // The order matters: ShowParameters still sees the old _prevProjectFileName and
            // rebuilds the pairs, and only then is the new path remembered.
            LoadProject(this.ProjectFileName);
            this.PreValidate();
            this.InitializeResultTableComboBox();
            this.ShowParameters();
            _prevProjectFileName = this.ProjectFileName.Clone();
        }

        private void rbMode_Checked(object sender, RoutedEventArgs e)
        {
            // The result-table combo box is visible only in ReturnResultTable mode.
            WpfUtil.SetVisibility(this.Mode == CallMode.ReturnResultTable, this.cboResultTable);
            this.GetContext().LayoutUpdateStartBindingAndCurrency();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new pair starts blank, and Validate rejects it until both a name and a value are
            // entered.
            this.Parameters.Add(new CallParameterPair());
            this.GetContext().LayoutUpdateStartBindingAndCurrency();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ImageButton btn = (ImageButton)sender;
            // Each remove button carries its row's pair in Tag.
            this.Parameters.Remove((CallParameterPair)btn.Tag);
            this.GetContext().LayoutUpdateStartBindingAndCurrency();
        }

        private void cboParameterName1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MissableComboBox cboParameterName1 = (MissableComboBox)sender;
            CallParameterPair pair = (CallParameterPair)cboParameterName1.Tag;  // To identify the specific pair, store it in the Tag property set by the grid's ItemSource setter
            var ctlParameterName2 = WpfUtil.FindItemControl<TypifiedParameterEditor>(this.ctlParameters, pair, "ctlParameterName2", true);
            // The chosen external name is copied into the value editor of the same row.
            if (ctlParameterName2 != null) ctlParameterName2.ParameterName = cboParameterName1.SelectedValue;
            this.ShowNote(cboParameterName1);
            // The owner is notified so the edit counts as a change.
            OnChildChanged(EventArgs.Empty);
        }

        private void ctlParameterName2_TypeOrValueChanged(object sender, EventArgs e)
        {
            this.OnChildChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Opens the external project.
        /// </summary>        
        private void OpenProject()
        {
            try
            {
                string fileName = MorphUtil.GetTypifiedPathValue(this.ProjectFileName, this.GetProject(), true);
                // An explicit existence check turns a missing file into a readable message. Any
                // failure is shown as an error ending in a period instead of being thrown.
                if (!System.IO.File.Exists(fileName)) throw new Exception("File named " + fileName + " does not exist.");
                AppServices.Open(fileName, null);
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to open project. " + StringUtil.AppendIfNotEndsWith(ex.Message, ".", false), null);
            }
        }

        /// <summary>
        /// Called by ValidationHelper.ValidateAll.
        /// </summary>        
        private Control GetFirstParameterNameControl(string parameterName)
        {
            // Returns the name combo box of the first pair with that name, so a duplicate-name
            // error focuses a concrete row.
            CallParameterPair first = this.Parameters.First(e => e.ParameterName == parameterName);
            return WpfUtil.FindItemControl<MissableComboBox>(this.ctlParameters, first, "cboParameterName1", false);
        }

        public Morph.CSContracts.Transformations.CallParameterPairCollection Parameters
        {
            get
            {
                return (Morph.CSContracts.Transformations.CallParameterPairCollection)ctlParameters.ItemsSource;
            }
            set
            {
                // Clearing first forces the grid to rebind even when the same collection instance
                // is assigned again.
                ctlParameters.ItemsSource = null;
                ctlParameters.ItemsSource = value;
            }
        }
        #endregion

        #region Helpers
        private Morph.CSContracts.TypifiedPath ProjectFileName
        {
            get { return this.ctlProjectFileName.TypifiedPath; }
            set { this.ctlProjectFileName.TypifiedPath = value; }
        }

        private CallMode Mode
        {
            get
            {
                // Checked in order: no result table, then result table, and anything else is
                // CaptureErrors. The cast throws if IsChecked is null.
                if ((bool)this.rbModeNoResultTable.IsChecked)
                    return CallMode.DoNotReturnResultTable;

                if ((bool)this.rbModeResultTable.IsChecked)
                    return CallMode.ReturnResultTable;

                return CallMode.CaptureErrors;
            }
            set
            {
                // Any value other than the two named modes selects the CaptureErrors button.
                if (value == CallMode.DoNotReturnResultTable)
                    this.rbModeNoResultTable.IsChecked = true;
                else
                if (value == CallMode.ReturnResultTable)
                    this.rbModeResultTable.IsChecked = true;
                else
                    this.rbModeCaptureErrors.IsChecked = true;
            }
        }

        private bool UseDefaultResultTable
        {
            // A selected key of 0 is read as using the default result table.
            get { return this.cboResultTable.GetSelectedKey() == 0; }
        }

        private string ResultTableName
        {
            get { return this.cboResultTable.GetSelectedName(); }
        }
        #endregion
    }
}
