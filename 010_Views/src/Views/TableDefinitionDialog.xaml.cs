using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Dialog intended for editing a TenTenDataTableDefinition.
    /// </summary>
    internal sealed partial class TableDefinitionDialog : StyledWindow
    {
        /// <summary>
        /// Holds the definition passed in by the caller; SaveToDefinition writes into this same
        /// object, so the caller sees edits only after OK.
        /// </summary>
        private TenTenDataTableDefinition _tenTenTableDefinition;
        private MetaDataset _metaDataset;

        /// <summary>
        /// Creates a new TableDefinitionDialog.
        /// </summary>
        public TableDefinitionDialog()
        {
            InitializeComponent();

            // Runs before Loaded, so the parameter label is already selected when the window first
            // appears.
            pathEditor.SelectParameterLabel();

            // Loading is deferred to Loaded so callers can call SetTableDefinition and
            // SetMetaDataset after construction but before ShowDialog.
            Loaded += new RoutedEventHandler(Window_Loaded);
        }

        /// <summary>
        /// Gets the TenTenDataTableDefinition that this window displays.
        /// </summary>
        /// <returns>The TenTenDataTableDefinition that this window displays.</returns>
        public TenTenDataTableDefinition GetTableDefinition()
        {
            return _tenTenTableDefinition;
        }

        /// <summary>
        /// Sets the TenTenDataTableDefinition that this window is to display.
        /// </summary>
        /// <param name="value">The TenTenDataTableDefinition that this window is to display.</param>
        public void SetTableDefinition(TenTenDataTableDefinition value)
        {
            _tenTenTableDefinition = value;
        }

        /// <summary>
        /// Gets the MetaDataset that this window displays.
        /// </summary>
        /// <returns>The MetaDataset that this window displays.</returns>
        public MetaDataset GetMetaDataset()
        {
            return _metaDataset;
        }

        /// <summary>
        /// Sets the MetaDataset that this window is to display.
        /// </summary>
        /// <param name="value">The MetaDataset that this window is to display.</param>
        public void SetMetaDataset(MetaDataset value)
        {
            _metaDataset = value;
        }

        /// <summary>
        /// OnInitialized override for providing further customization after initialization.
        /// </summary>
        /// <param name="e">Event data</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The window height should size to its content.
            // The window width, as set explicitly by the window, should remain fixed.
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            // Disable minimize and maximize buttons in the window's title bar.
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // The style key comes from the resource table; the empty array passes no extra style
            // names.
            this.LoadStyles<Button>(ResourceStrings.Lookup(1419669679), Array.Empty<string>());

            pathEditor.FocusEditor();

            // Runs last so the controls are filled only after styles and focus are set; does
            // nothing if either input is still null.
            LoadFromDefinition();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Validate inputs.
            if (!Validate())
            {
                // Leaving without setting DialogResult keeps the dialog open so the user can
                // correct the input.
                return;
            }

            // Save the results to the table definition.
            SaveToDefinition();

            // Return to caller.
            this.DialogResult = true;
        }

        /// <summary>
        /// Updates the specified controls in this dialog.
        /// </summary>
        public void LoadFromDefinition()
        {
            // Can't update the controls unless there's something to initialize them from.
            if (GetTableDefinition() == null || GetMetaDataset() == null)
            {
                // With either input null the controls keep their XAML defaults, and OK would then
                // save those defaults only if a definition exists.
                return;
            }

            // Table Path
            this.SetTablePath(GetTableDefinition().TablePath.Clone());

            // Table Title
            this.SetTitle(GetTableDefinition().Title);

            // Table Description
            this.SetDescription(GetTableDefinition().Description);

            // Table LongDescription
            this.SetLongDescription(GetTableDefinition().LongDescription);

            // Columns
            this.columnsEditor.Initialize(GetTableDefinition().Columns, GetMetaDataset());

            // Set visiblity of the panel that is hidden for calculated datasets.
            WpfUtil.SetVisibility(MetaDataset.IsCalculated(GetMetaDataset()) == false, calculatedPanel);
        }

        /// <summary>
        /// Returns true if the inputs of this dialog are valid and false otherwise.
        /// </summary>
        /// <returns>True if the inputs are valid, false otherwise.</returns>
        public bool Validate()
        {
            // The checks run in order and stop at the first failure, so the user sees one error at
            // a time.
            if (!this.pathEditor.Validate(ResourceStrings.Lookup(1419708936), null))
            {
                return false;
            }

            // The path is checked against the default project's parameters, not against the
            // MetaDataset given to this dialog.
            if (!ValidatePath(pathEditor, global::AppServices.GetDefault()))
            {
                return false;
            }

            // The columns editor is expected to report its own errors; this method only stops the
            // save.
            if (!this.columnsEditor.IsValid())
            {
                return false;
            }

            // Done
            return true;
        }

        /// <summary>
        /// Sets the properties of the TenTenTableDefinition to the values of the controls in this dialog.
        /// </summary>
        public void SaveToDefinition()
        {
            // Can't update the definition unless there is one.
            if (GetTableDefinition() != null)
            {
                // Table Path
                GetTableDefinition().TablePath = this.GetTablePath();

                // Table Title
                GetTableDefinition().Title = this.GetTitle();

                // Table Description
                GetTableDefinition().Description = this.GetDescription();

                // Table LongDescription
                GetTableDefinition().LongDescription = this.GetLongDescription();

                // Columns
                GetTableDefinition().Columns = this.columnsEditor.GetResult();
            }
        }

        #region "TablePath"

        /// <summary>
        /// Returns the editor's current TypifiedText; SetTablePath was given a clone, so edits do
        /// not touch the definition until OK.
        /// </summary>
        private TypifiedText GetTablePath()
        {
            return this.pathEditor.TypifiedText;
        }

        private void SetTablePath(TypifiedText value)
        {
            this.pathEditor.TypifiedText = value;
        }

        #endregion

        #region "Table title, description, and long description"        

        /// <summary>
        /// Gets the table title.
        /// Returns the inputted title, trimmed.
        /// </summary>
        /// <returns>The table title.</returns>
        public string GetTitle()
        {
            // Trim means leading or trailing spaces are never saved; whitespace-only input is
            // saved as an empty string.
            return this.titleBox.Text.Trim();
        }

        /// <summary>
        /// Sets the table title.
        /// </summary>
        /// <param name="value">The table title.</param>
        public void SetTitle(string value)
        {
            this.titleBox.Text = value;
        }

        /// <summary>
        /// Gets the table description.
        /// Returns the inputted description.
        /// </summary>
        /// <returns>The table description.</returns>
        public string GetDescription()
        {
            return this.descriptionBox.Text.Trim();
        }

        /// <summary>
        /// Sets the table description.
        /// </summary>
        /// <param name="value">The table description.</param>
        public void SetDescription(string value)
        {
            this.descriptionBox.Text = value;
        }

        /// <summary>
        /// Gets the table long description.
        /// Returns the inputted long description.
        /// </summary>
        /// <returns>The table long description.</returns>
        public string GetLongDescription()
        {
            return this.longDescriptionBox.Text.Trim();
        }

        /// <summary>
        /// Sets the table long description.
        /// </summary>
        /// <param name="value">The table long description.</param>
        public void SetLongDescription(string value)
        {
            this.longDescriptionBox.Text = value;
        }

        #endregion

        #region "Static methods"

        /// <summary>
        /// Shows the user interface that allows editing the provided TenTenTableDefinition.
        /// </summary>
        /// <param name="tableDefinition">The TenTenTableDefinition to edit.</param>
        /// <param name="metaDataset">The MetaDataset that is associated with the TableDefinition.</param>
        /// <returns>True if the user closed the dialog by clicking on OK, false otherwise.</returns>
        public static bool EditDefinition(TenTenDataTableDefinition tableDefinition, MetaDataset metaDataset)
        {
            // Declare TableDefinitionDialog window.
            TableDefinitionDialog window = new TableDefinitionDialog();

            // Initialize window.
            window.SetTableDefinition(tableDefinition);
            // Both values must be set before ShowDialog, because Window_Loaded reads them.
            window.SetMetaDataset(metaDataset);

            // Show window.
            return window.ShowDialog().Value;
        }

        /// <summary>
        /// Returns a Boolean value indicating whether or not the path's value is valid.
        /// </summary>
        /// <param name="tenTenEditor">TypifiedParameterEditor to validate.</param>
        /// <param name="project">Project data context.</param>
        /// <returns>A Boolean value indicating whether or not the value of the path is valid.</returns>
        public static bool ValidatePath(TypifiedParameterEditor tenTenEditor, Project project)
        {
            // Any exception from evaluating or validating the path is shown to the user and
            // counted as invalid, rather than being thrown to the caller.
            try
            {
                // The text is resolved against the project's parameters before validation, so a
                // path built from parameters is checked in its expanded form.
                TypifiedText value = tenTenEditor.TypifiedText;

                // Validate the path.
                string errorStr = ValidationUtil.ValidateTenTenDataTablePath(value.GetTextValue(project.Parameters));

                // If validation failed...
                if (!String.IsNullOrEmpty(errorStr))
                {
                    // Focus the editor.
                    tenTenEditor.FocusEditor();

                    // Show error.
                    global::MessageService.ShowError(errorStr, null);

                    // Return failure.
                    return false;
                }

                // Success means either a null or an empty error string.
                return true;
            }
            catch (Exception ex)
            {
                // Focus the editor.
                tenTenEditor.FocusEditor();

                // Show error.
                global::MessageService.ShowError(ex.Message, null);

                // Return failure.
                return false;
            }
        }

        #endregion
    }
}
