/*
 * An editor for one DataCatalogItem: LoadFromItem copies the item's fields into the controls, and
 * SaveToItem validates the controls and writes their values back. SetModule and SetItem must be
 * called before LoadFromItem, because loading reads the item and fills the table and parameter
 * choices from the module. A pair of radio buttons chooses between a workflow table and a server
 * file path as the result. Only the matching input is shown, validated and saved. The
 * ignoreChanges flag mutes the change handlers while loading, so ResultTypeChanged, TableSelected
 * and ServerFileChanged are raised by user edits rather than by filling the controls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataCatalog;
using Morph.CSContracts.Util;


namespace App.Views
{
    internal sealed partial class DataCatalogItemEditor : UserControl
    {
        /// <summary>
        /// Set to true only for the body of LoadFromItem, so that change handlers fired by
        /// assigning control values do not raise the public events.
        /// </summary>
        private bool ignoreChanges = false;

        /// <summary>
        /// Supplies the tables and parameter names read by SetWorkflowTableName and
        /// PresentParameterNames, so it must be set before LoadFromItem.
        /// </summary>
        private Module parentModule;

        private DataCatalogItem dataCatalogItem = null;

        /// <summary>
        /// The icon name has no control in this editor; it is held here so that LoadFromItem and
        /// SaveToItem carry it through unchanged.
        /// </summary>
        private string iconName;

        /// <summary>
        /// Remains null until LoadFileDialogSettings has connected; while it is null the file
        /// browse callback returns an empty string.
        /// </summary>
        private FileDialogSettings fileDialogSettings = null;

        public event EventHandler ResultTypeChanged;

        public event ObjectEventHandler<Table> TableSelected;

        public event ObjectEventHandler<TypifiedText> ServerFileChanged;

        public DataCatalogItemEditor()
        {
            this.InitializeComponent();

            this.dataViewCategoryNameTextBox.Initialize(true);
            // The category box's browse action opens BrowseCategoryName with the box's current
            // text.
            this.dataViewCategoryNameTextBox.SetBrowseAction(
                DataTypes.GetLabel(StringTable.Get(1634198518)),
                StringTable.Get(1634198401),
                this.BrowseCategoryName);
            this.filePathTextChooser.Initialize();
            this.filePathTextChooser.EnableTypeSelection();

            // The callback receives the chooser's current value and returns the newly picked path,
            // or an empty string.
            this.filePathTextChooser.SetBrowseDialog(
                AppContext.GetString(StringTable.Get(1634188232)),
                StringTable.Get(1634115630),
                (string oldValue) =>
                {
                    if (this.fileDialogSettings != null)
                    {
                        // Resets the allowed extensions to png on every open, replacing whatever
                        // list the settings held before.
                        this.fileDialogSettings.AllowedExtensions = new String[] { "png" };
                        return FileDialogHelper.Open(
                            this.fileDialogSettings,
                            oldValue,
                            null,
                            null,
                            null,
                            false,
                            true,
                            false,
                            String.Empty,
                            null);
                    }
                    return String.Empty;
                });
        }

        public Module GetModule()
        {
            return this.parentModule;
        }

        public void SetModule(Module value)
        {
            this.parentModule = value;
        }

        public DataCatalogItem GetItem()
        {
            return this.dataCatalogItem;
        }

        public void SetItem(DataCatalogItem value)
        {
            this.dataCatalogItem = value;
        }

        /// <summary>
        /// This presents the data in the data catalog item object
        /// for user interaction.
        /// </summary>
        public void LoadFromItem()
        {
            // Raised before any control is filled, because the radio buttons, table chooser and
            // file chooser assigned below fire the handlers that check this flag.
            this.ignoreChanges = true;

            PresentDataViewCategoryName(this.GetItem().DataViewCategoryName);
            PresentDataCatalogEntryName(this.GetItem().Name);
            PresentIconName(this.GetItem().IconName);
            // The radio button checked here decides which result input
            // EnforceVisibilityOfResultInputs shows further down.
            SetResultType(this.GetItem().ResultType);
            SetWorkflowTableName(this.GetItem().WorkflowTableName);
            this.SetServerFile(this.GetItem().ServerFileName);
            PresentShortDescription(this.GetItem().Description);
            PresentLongDescription(this.GetItem().LongDescription);
            PresentParameterNames(this.GetItem().ParameterNames);

            this.EnforceVisibilityOfResultInputs();

            // Starts an asynchronous connection and returns at its first await, so the file browse
            // button stays disabled until the connection completes.
            this.LoadFileDialogSettings();

            this.ignoreChanges = false;
        }

        public bool SaveToItem()
        {
            // Returns before any assignment, so a failed validation leaves the item exactly as it
            // was.
            if (!this.Validate())
            {
                return false;
            }

            this.GetItem().DataViewCategoryName = RetrieveDataViewCategoryName();
            this.GetItem().Name = RetrieveDataCatalogEntryName();
            this.GetItem().IconName = RetrieveIconName();
            this.GetItem().ResultType = GetResultType();

            // Keeps only the input for the chosen result type and clears the other: saving as a
            // workflow table empties the server file, and saving as a file path empties the table
            // name.
            if (this.GetResultType() == DataCatalogResultType.WorkflowTable)
            {
                this.GetItem().WorkflowTableName = GetWorkflowTableName();
                // Changes the existing TypifiedText in place instead of replacing the object.
                this.GetItem().ServerFileName.Value = "";
                this.GetItem().ServerFileName.Type = TypifiedTextType.Plain;
            }
            else if (this.GetResultType() == DataCatalogResultType.FilePath)
            {
                this.GetItem().ServerFileName = GetServerFile();
                this.GetItem().WorkflowTableName = "";
            }

            this.GetItem().Description = RetrieveShortDescription();
            this.GetItem().LongDescription = RetrieveLongDescription();
            this.GetItem().ParameterNames = RetrieveParameterNames();

            return true;
        }

        private bool Validate()
        {
            // Checks run in order: category name, then the result input for the current type, then
            // the short description; the first failure stops the rest.
            if (!this.dataViewCategoryNameTextBox.Validate(StringTable.Get(1634115607), false, null))
            {
                return false;
            }

            if (this.GetResultType() == DataCatalogResultType.WorkflowTable
                && !this.wfTableChooser.Validate(StringTable.Get(1634115708), null))
            {
                return false;
            }

            if (this.GetResultType() == DataCatalogResultType.FilePath
                && !this.filePathTextChooser.Validate(StringTable.Get(1634163742), null))
            {
                return false;
            }

            // Only this check passes a callback, SelectDescriptionTab; the other checks pass null.
            if (!this.descriptionBox.Validate(StringTable.Get(1634154379), false, this.SelectDescriptionTab))
            {
                return false;
            }

            return true;
        }

        private void SelectDescriptionTab()
        {
            this.tabControl.SelectedItem = this.descriptionTab;
        }

        private void EnforceVisibilityOfResultInputs()
        {
            // Exactly one of the two result inputs is visible, because GetResultType returns one
            // of two values.
            WpfUtil.SetVisibility(
                this.GetResultType() == DataCatalogResultType.WorkflowTable,
                this.wfTableChooser);

            WpfUtil.SetVisibility(
                this.GetResultType() == DataCatalogResultType.FilePath,
                this.filePathTextChooser);
        }

        /// <summary>
        /// Lets the user pick a category name from the list of known categories.
        /// </summary>
        private async Task<String> BrowseCategoryName(string path)
        {
            String value = String.Empty;

            await Task.Delay(100);

            // The list is built here with three fixed entries, so the emptiness check below passes
            // on every call.
            var categoryNames = new List<string>()
            {
                StringTable.Get(1634116109),
                StringTable.Get(1634116217),
                StringTable.Get(1634116213)
            };

            if (!CollectionUtil.IsListNullOrEmpty(categoryNames))
            {
                // The current text is the picker's starting value; if the pick fails, the method
                // returns an empty string rather than the old text.
                object retrievedValue = path;
                bool success = ListPicker.Pick(
                    categoryNames, ref retrievedValue, null, StringTable.Get(1634116556), Window.GetWindow(this));
                if (success)
                {
                    value = retrievedValue.ToString();
                }
            }

            return value;
        }

        /// <summary>
        /// Does the same work as OnDataCatalogResultTypeTextChanged: refresh visibility, then
        /// notify listeners.
        /// </summary>
        private void OnAreaTextChanged(object sender, RoutedEventArgs e)
        {
            if (!this.ignoreChanges)
            {
                this.EnforceVisibilityOfResultInputs();
                this.OnResultTypeChanged(EventArgs.Empty);
            }
        }

        private void OnDataCatalogResultTypeTextChanged(object sender, RoutedEventArgs e)
        {
            if (!this.ignoreChanges)
            {
                this.EnforceVisibilityOfResultInputs();
                this.OnResultTypeChanged(EventArgs.Empty);
            }
        }

        private void OnResultTableSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!this.ignoreChanges)
            {
                // Forwards the chooser's selected Table, which may be null, to TableSelected
                // subscribers.
                this.OnTableSelected(new ObjectEventArgs<Table>(this.GetSelectedTable()));
            }
        }

        private void OnServerFileNameChanged(object sender, EventArgs e)
        {
            if (!this.ignoreChanges)
            {
                this.OnServerFileSelected(new ObjectEventArgs<TypifiedText>(this.GetServerFile()));
            }
        }

        private void OnEditLongDescription(object sender, RoutedEventArgs e)
        {
            this.EditLongDescription();
        }

        private async void LoadFileDialogSettings()
        {
            // Disabled first so that no browse can start before fileDialogSettings exists.
            this.filePathTextChooser.SetBrowseEnabled(false);

            try
            {
                // Connects, then builds the dialog settings from the session's server, space and
                // access.
                var session = new ConnectorSession();
                await session.ConnectAsync(ConnectorHostProvider.GetInstance().CreateConnector());
                this.fileDialogSettings = new FileDialogSettings(
                    session.GetServer(), session.GetSpace(), session.GetAccess(), true, null);
                // Reached only after a successful connection; if any step throws, the catch leaves
                // browsing disabled and the settings null.
                this.filePathTextChooser.SetBrowseEnabled(true);
            }
            catch (Exception)
            {
            }
        }

        private void EditLongDescription()
        {
            string text = this.RetrieveLongDescription();
            // Starts from the current long description; on confirm the trimmed result replaces it,
            // and on cancel the box is left unchanged.
            if (TextInputDialog.Show(
                    ref text,
                    StringTable.Get(1634115681),
                    1000,
                    false,
                    true,
                    null,
                    null,
                    Window.GetWindow(this)))
            {
                this.PresentLongDescription(text.Trim());
            }
        }

        #region presentation functions
        private String RetrieveDataCatalogEntryName()
        {
            return this.dataCatEntryNameTextBox.Text.Trim();
        }

        private void PresentDataCatalogEntryName(String value)
        {
            this.dataCatEntryNameTextBox.Text = value;
        }

        private String RetrieveDataViewCategoryName()
        {
            return this.dataViewCategoryNameTextBox.Text.Trim();
        }

        private void PresentDataViewCategoryName(String value)
        {
            this.dataViewCategoryNameTextBox.Text = value;
        }
        
        private String RetrieveIconName()
        {
            // Returns the value stored by PresentIconName, with no trimming.
            return iconName; 
        }

        private void PresentIconName(String value)
        {
            iconName = value; 
        }

        public Table GetSelectedTable()
        {
            return this.wfTableChooser.GetSelectedItem();
        }

        public String GetWorkflowTableName()
        {
            return this.wfTableChooser.GetSelectedName();
        }

        /// <summary>
        /// Three cases: a null or empty name clears the selection; a name that resolves to a Table
        /// selects that object; otherwise, say for a table named Orders that is missing from the
        /// module, the raw name is handed to the chooser along with a true flag.
        /// </summary>
        public void SetWorkflowTableName(String value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // The as-cast gives null both when the name is not found and when it names an
                // object that is not a Table.
                var table = this.GetModule().FindModelObjectByName(value) as Table;
                if (table == null)
                {
                    this.wfTableChooser.Update(
                        this.GetModule().Tables, value, (Table) null, true, (Table) null);
                }
                else
                {
                    this.wfTableChooser.Update(
                        this.GetModule().Tables, table, (Table) null, (Table) null);
                }
            }
            else
            {
                this.wfTableChooser.Update(
                        this.GetModule().Tables, (Table) null, (Table) null, (Table) null);
            }
        }

        public TypifiedText GetServerFile()
        {
            return this.filePathTextChooser.TypifiedText;
        }

        public void SetServerFile(TypifiedText typiTextValue)
        {
            this.filePathTextChooser.TypifiedText = typiTextValue;
        }

        public DataCatalogResultType GetResultType()
        {
            // An unchecked table button is read as FilePath, so there is no third value.
            return (this.wfTableRadioButton.IsChecked.Value ? DataCatalogResultType.WorkflowTable : DataCatalogResultType.FilePath);
        }

        public void SetResultType(DataCatalogResultType resultType)
        {
            // Any value other than WorkflowTable checks the file path button.
            if (resultType == DataCatalogResultType.WorkflowTable)
            {
                this.wfTableRadioButton.IsChecked = true;
            }
            else
            {
                this.filePathRadioButton.IsChecked = true;
            }
        }

        private String RetrieveShortDescription()
        {
            return this.descriptionBox.Text.Trim();
        }

        private void PresentShortDescription(String value)
        {
            this.descriptionBox.Text = value;
        }

        private String RetrieveLongDescription()
        {
            return this.longDescTextBox.Text.Trim();
        }

        private void PresentLongDescription(String value)
        {
            this.longDescTextBox.Text = value;
        }

        private StringCollection RetrieveParameterNames()
        {
            // Built from the interface names currently held by the parameter editor.
            return new StringCollection(paramEditor.GetInterfaceNames());
        }

        private void PresentParameterNames(StringCollection value)
        {
            // Offers all of the module's parameter names, with the item's saved names passed as
            // the current set.
            this.paramEditor.PresentParameterSet(
                this.GetModule().Parameters.Names, value, false);
        }
        #endregion

        #region events and triggers
        private void OnResultTypeChanged(EventArgs e)
        {
            // The null check makes raising the event a no-op when nothing has subscribed.
            if (ResultTypeChanged != null)
            {
                ResultTypeChanged(this, e);
            }
        }

        private void OnTableSelected(ObjectEventArgs<Table> e)
        {
            if (this.TableSelected != null)
            {
                this.TableSelected(this, e);
            }
        }

        private void OnServerFileSelected(ObjectEventArgs<TypifiedText> e)
        {
            if (this.ServerFileChanged != null)
            {
                this.ServerFileChanged(this, e);
            }
        }
        #endregion
    }
}
