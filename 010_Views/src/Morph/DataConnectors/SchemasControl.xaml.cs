/*
 * WPF code-behind for a control that edits a data connector's schema filter: whether filtering is
 * on, which list mode applies, and the list of schema names. Assigning DataConnector copies its
 * settings into the controls with a cloned list, so edits stay local until Apply or ApplyTo writes
 * a fresh clone back to a connector. Names are added by typing, with a case-insensitive duplicate
 * check, or by picking from the schemas a reader lists. They are edited in place through per-item
 * text boxes and removed by button. Validate reports an empty allow-list, blank names or
 * duplicates and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors;

internal partial class SchemasControl
{
    #region Private fields

    private IDataConnectorWithSchemas _dataConnector;

    #endregion Private fields

    #region Public properties

    public IDataConnectorWithSchemas DataConnector
    {
        get => _dataConnector;
        set
        {
            _dataConnector = value;

            // Loads the new connector's values at once; a null connector leaves the controls
            // showing whatever they held before.
            ShowProperties();
        }
    }

    public bool FilterSchemas
    {
        get => (bool)chkFilterSchemas.IsChecked;

        set => chkFilterSchemas.IsChecked = value;
    }

    /// <summary>
    /// When set, AddFromList reads schemas through the connector this returns instead of
    /// DataConnector, and a null return ends the action without any message.
    /// </summary>
    public Func<IDataConnectorWithSchemas> GetPreConfiguredDataConnectorCallback { get; set; }

    public FilterSchemasMode FilterSchemasMode
    {
        // The mode is the enum value cast from the selected index, so the order of items added in
        // the constructor defines the mapping.
        get => (FilterSchemasMode)tsMode.SelectedIndex;
        set => tsMode.SelectedIndex = (int)value;
    }

    public StringCollection Schemas
    {
        get => (StringCollection)ctlSchemas.ItemsSource;
        set => ctlSchemas.ItemsSource = value;
    }

    public string NewSchema => txtAdd.Text.Trim();

    #endregion Public properties

    public string ListDialogTitle { get; set; } = "Select schemas".Localize();
    public string MsgSchemaAdded { get; set; } = "Schema was already added".Localize();

    public string MsgWhitelistRequired { get; set; } =
        "You must specify at least one schema in the 'Allow only following schemas' mode".Localize();

    public string MsgSchemaNotSpecified { get; set; } = $"You must specify 'schema' value".Localize();

    public string MsgCannotShowList { get; set; } = "Error occurred while attempting to show the list of schemas: {0}".Localize();
    public string SchemaText { get; set; } = "schema".Localize();
    public string FilterSchemasText { get => (string)chkFilterSchemas.Content; set => chkFilterSchemas.Content = value; }
    public string SchemasText { get; set; } = "Schemas".Localize();

    public SchemasControl()
    {
        InitializeComponent();

        tsMode.AddItems(
        [
            "Allow all schemas except those specified in the list".Localize(),
            "Allow only the schemas specified in the list".Localize()
        ]);

        // Sets the Add button's initial enabled state from txtAdd's current text.
        SetAvailabilityOfControls();
    }

    #region Event handlers

    private void chkFilterSchemas_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        WpfUtil.SetVisibility(FilterSchemas, pnlMode, scrollViewer);
    }

    private void txtSchema_TextChanged(object sender, TextChangedEventArgs e)
    {
        var txt = (TextBox)sender;

        var item = WpfUtil.FindParentByType<ContentPresenter>(txt);
        // Finds the edited item's position by walking up from the text box to its ContentPresenter
        // container.
        int index = ctlSchemas.ItemContainerGenerator.IndexFromContainer(item);

        string schemaName = txt.Text.Trim();

        // Writes only when the trimmed text differs, e.g. typing a trailing space after "dbo"
        // leaves the stored "dbo" untouched.
        if (Schemas[index] != schemaName)
        {
            Schemas[index] = schemaName;
        }
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
        var btn = (ImageButton)sender;

        // The button's Tag holds the schema string, so the item is looked up by value rather than
        // by position.
        Schemas.Remove((string)btn.Tag);
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidationHelper.ValidateTextBox(txtAdd, StringUtil.UppercaseFirst(SchemaText), false, null, false))
        {
            return;
        }

        // The check ignores case, so "DBO" is rejected when "dbo" is already listed; focus returns
        // to the text box before the error shows.
        if (Schemas.Any(schema => schema.AreStringsEqualCaseInsensitive(NewSchema)))
        {
            txtAdd.Focus();
            MessageDialogs.ShowError(MsgSchemaAdded, this);
            return;
        }

        Schemas.Add(NewSchema);

        // Clearing the text raises txtAdd_TextChanged, which disables the Add button again.
        txtAdd.Text = string.Empty;
    }

    private void btnAddFromList_Click(object sender, RoutedEventArgs e)
    {
        AddFromList();
    }

    /// <summary>
    /// Any exception from the callback, the reader or the picker is caught here, logged and shown
    /// to the user.
    /// </summary>
    private async void AddFromList()
    {
        try
        {
            var dataConnector = _dataConnector;

            if (GetPreConfiguredDataConnectorCallback != null)
            {
                dataConnector = GetPreConfiguredDataConnectorCallback();

                if (dataConnector == null)
                {
                    return;
                }
            }

            var reader = DataAccessorsFactory.CreateSchemasListReader(dataConnector);

            // The read cannot be cancelled.
            var allSchemas = await reader.GetAllSchemasAsync(CancellationToken.None);

            // The picker starts with nothing preselected and fills this list through the ref
            // argument.
            var selectedSchemas = new List<string>();

            if (StringListPickerWindow.ShowPicker(allSchemas, ref selectedSchemas, SchemaText, ListDialogTitle,
                    true, true, false, Window.GetWindow(this)))
            {
                foreach (string schema in selectedSchemas)
                {
                    // Skips names already in the list under a case-insensitive comparison.
                    if (!Schemas.Contains(schema, StringComparer.InvariantCultureIgnoreCase))
                    {
                        Schemas.Add(schema);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Loggers.Ui.Error(exc, "Error occurred attempting to show the list of schemas");

            MessageDialogs.ShowError(string.Format(MsgCannotShowList, exc.Message), this);
        }
    }

    private void txtAdd_TextChanged(object sender, TextChangedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    #endregion Event handlers

    #region Public methods

    public void ShowProperties()
    {
        if (_dataConnector != null)
        {
            FilterSchemas = _dataConnector.FilterSchemas;
            FilterSchemasMode = _dataConnector.FilterSchemasMode;
            // Cloned so that editing in the control does not change the connector until Apply or
            // ApplyTo.
            Schemas = _dataConnector.Schemas.Clone();
        }
    }

    /// <summary>
    /// Validates the input
    /// </summary>
    /// <param name="beforeMessageCallback">A callback ti execute right before a message is shown</param>
    public bool Validate(Action beforeMessageCallback = null)
    {
        // Validate only when filtering is active

        if (!FilterSchemas)
        {
            return true;
        }

        // An allow-list with no entries is rejected before the per-name checks.
        if (FilterSchemasMode == FilterSchemasMode.Whitelist && !Schemas.Any())
        {
            beforeMessageCallback?.Invoke();

            txtAdd.Focus();

            MessageDialogs.ShowError(MsgWhitelistRequired, this);

            return false;
        }

        foreach (string schema in Schemas)
        {
            if (string.IsNullOrWhiteSpace(schema))
            {
                beforeMessageCallback?.Invoke();

                // Focuses the text box of the blank entry so the user can fill it in.
                Morph.Util.ControlsUtil.FocusItemControl(ctlSchemas, schema, "txtSchema");

                MessageDialogs.ShowError(MsgSchemaNotSpecified, this);

                return false;
            }
        }

        // The helper receives GetFirstSchemaTextBox so it can locate a text box for the schema it
        // reports.
        if (!ValidationHelper.ValidateUnique(Schemas, GetFirstSchemaTextBox, SchemasText, SchemaText, beforeMessageCallback))
        {
            return false;
        }

        return true;
    }

    private Control GetFirstSchemaTextBox(string schema)
    {
        return WpfUtil.FindItemControl<TextBox>(ctlSchemas, schema, "txtSchema");
    }

    public void Apply()
    {
        ApplyTo(_dataConnector);
    }

    public void ApplyTo(IDataConnectorWithSchemas dataConnector)
    {
        dataConnector.FilterSchemas = FilterSchemas;
        dataConnector.FilterSchemasMode = FilterSchemasMode;
        // A clone is stored so that later edits in the control do not reach the connector.
        dataConnector.Schemas = Schemas.Clone();
    }

    #endregion Public methods

    private void SetAvailabilityOfControls()
    {
        // The trimmed text decides, so typing only spaces keeps Add disabled.
        btnAdd.IsEnabled = !string.IsNullOrEmpty(NewSchema);
    }
}
