/*
 * Edits the schema filter of a database data connector: an on/off toggle, a filter mode chosen by
 * index, and a list of schema names bound to SchemaItems. SetDataConnector loads the connector's
 * values into the controls and works on a clone of its schema list, so edits stay local. Validate
 * checks the edited state, and ApplyToConnector or WriteToConnector copies it back. Schemas can be
 * typed in, imported from the database, or removed per row, and duplicates are rejected regardless
 * of case.
 */
namespace App.Views {
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for SchemaFilterControl.xaml
/// </summary>
internal sealed partial class SchemaFilterControl : UserControl
{
    public SchemaFilterControl() 
    {
        this.InitializeComponent();
        // Insert code required on object creation below this point.
        this.FilterMode.SetItems(new string [] {this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_ADDBUTTON_TOOLTIP"), this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_REMOVEBUTTON_TOOLTIP")});
        // The Add button starts disabled while the new-schema box is empty.
        this.UpdateAddButton();
    }

    /// <summary>
    /// backing field
    /// </summary>
    private Morph.CSContracts.DataConnectors.DbDataConnectorBase dataConnector = null;

    public void LoadFromConnector()
    {
        // With no connector set, the controls keep whatever they showed before.
        if ((this.dataConnector != null))
        {
            {
                this.SetFilterEnabled(this.dataConnector.FilterSchemas);
                this.SetFilterMode(this.dataConnector.FilterSchemasMode);
                // Cloning keeps edits in this control away from the connector until
                // WriteToConnector stores a fresh clone.
                this.SetSchemaList(this.dataConnector.Schemas.Clone());
            }
        }
        else
        {
        }
    }

    public bool Validate(System.Action action)
    {
        // A disabled filter needs no schemas, so every later check is skipped.
        if (!this.IsFilterEnabled())
        {
            {
                return true;
            }
        }
        else
        {}
        // OnlyInList mode needs at least one schema, so an empty list fails here.
        if (this.GetFilterMode() == Morph.CSContracts.FilterSchemasMode.OnlyInList && !(this.GetSchemaList().Any<string>()))
        {
            {
                // On each failing check, action runs before focus moves and the error appears. It
                // is also passed on to the uniqueness check.
                if ((action != null))
                {
                    {
                        action();
                    }
                }
                else
                {
                }
                this.NewSchemaBox.Focus();
                ErrorReporter.ShowError(this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_NOSCHEMA_MESSAGE"), this);
                return false;
            }
        }
        else
        {
        }
        foreach (string schema in this.GetSchemaList())
        {
            // A blank or whitespace-only entry is highlighted in the list, and validation stops at
            // the first one found.
            if (string.IsNullOrWhiteSpace(schema))
            {
                {
                    if ((action != null))
                    {
                        {
                            action();
                        }
                    }
                    else
                    {
                    }
                    ItemHighlighter.HighlightItem(this.SchemaItems, schema, "IDS_DS_SCHEMA_VALIDATION_SCHEMA_NAME_EMPTY");
                    ErrorReporter.ShowError(this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_ONEMPTYSCHEMA_MESSAGE"), this);
                    return false;
                }
            }
            else
            {
            }
        }
        // The lookup lambda lets ValidationHelper find the TextBox for a given name among the rows
        // of SchemaItems.
        if (!(ValidationHelper.ValidateUniqueNames(this.GetSchemaList(), (string name) => Morph.CSContracts.Util.WpfUtil.FindItemControl<System.Windows.Controls.TextBox>(this.SchemaItems, name, "IDS_DS_SCHEMA_VALIDATION_SCHEMA_NAME_EMPTY", false), this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_SCHEMADUPLICATE_MESSAGE"), this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_INVALIDSCHEMANAME_MESSAGE"), action)))
        {
            {
                return false;
            }
        }
        else
        {}
        return true;
    }

    public void ApplyToConnector()
    {
        this.WriteToConnector(this.dataConnector);
    }

    public void WriteToConnector(Morph.CSContracts.DataConnectors.DbDataConnectorBase dbDataConnector)
    {
        // Needs a non-null connector. ApplyToConnector passes the one given to SetDataConnector.
        dbDataConnector.FilterSchemas = this.IsFilterEnabled();
        dbDataConnector.FilterSchemasMode = this.GetFilterMode();
        // Stores a clone, so later edits in the control do not change the connector's list.
        dbDataConnector.Schemas = this.GetSchemaList().Clone();
    }

    public Morph.CSContracts.DataConnectors.DbDataConnectorBase GetDataConnector() 
    {
        return this.dataConnector;
    }

    public void SetDataConnector(Morph.CSContracts.DataConnectors.DbDataConnectorBase value) 
    {
        // Setting the connector reloads the controls from it at once, replacing any unsaved edits.
        this.dataConnector = value;
        this.LoadFromConnector();
    }

    public bool IsFilterEnabled() 
    {
        // Assumes the toggle is never indeterminate, because Nullable.Value throws when IsChecked
        // is null.
        return this.FilterToggle.IsChecked.Value;
    }

    public void SetFilterEnabled(bool value) 
    {
        this.FilterToggle.IsChecked = value;
    }

    public Morph.CSContracts.FilterSchemasMode GetFilterMode() 
    {
        // The selected index maps directly onto the enum: index 1 gives FilterSchemasMode value 1.
        // The order of the two items set in the constructor must therefore follow the enum.
        return (Morph.CSContracts.FilterSchemasMode)(this.FilterMode.GetSelectedIndex());
    }

    public void SetFilterMode(Morph.CSContracts.FilterSchemasMode value) 
    {
        this.FilterMode.SetSelectedIndex(((int)(value)));
    }

    public Morph.CSContracts.StringCollection GetSchemaList() 
    {
        // Returns null until a list has been set, which happens through LoadFromConnector.
        return ((Morph.CSContracts.StringCollection)(this.SchemaItems.ItemsSource));
    }

    public void SetSchemaList(Morph.CSContracts.StringCollection value) 
    {
        this.SchemaItems.ItemsSource = value;
    }

    public string GetNewSchemaText() 
    {
        return this.NewSchemaBox.Text.Trim();
    }

    private string Localize(string key)
    {
        // Falls back to an empty string, so callers never receive null.
        return Morph.CSContracts.Localization.Localizer.Localize(this, key) ?? string.Empty;
    }

    private void OnFilterToggleChanged(object sender, System.Windows.RoutedEventArgs e)
    {
        // The schema panel and the empty hint share one visibility, and both follow the toggle.
        Morph.CSContracts.Util.WpfUtil.SetVisibility(this.IsFilterEnabled(), this.SchemaPanel, this.EmptyHint);
    }

    private void OnSchemaTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        TextBox textBox = ((TextBox)(sender));
        // The row index comes from the ContentPresenter that wraps this TextBox inside
        // SchemaItems.
        ContentPresenter presenter = Morph.CSContracts.Util.WpfUtil.FindParentByType<System.Windows.Controls.ContentPresenter>(textBox);
        int index = this.SchemaItems.ItemContainerGenerator.IndexFromContainer(presenter);
        string text = textBox.Text.Trim();
        // Writes the trimmed text back only when it differs, so typing " sales " stores "sales".
        if ((this.GetSchemaList()[index] != text))
        {
            {
                this.GetSchemaList()[index] = text;
            }
        }
        else
        {
        }
    }

    private void OnRemoveSchemaClick(object sender, System.Windows.RoutedEventArgs e)
    {
        Morph.Controls.ImageButton button = ((Morph.Controls.ImageButton)(sender));
        // Each remove button carries its schema name in Tag, and that name is what gets removed.
        this.GetSchemaList().Remove(((string)(button.Tag)));
    }

    private void OnAddClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!ValidationHelper.ValidateNotEmpty(this.NewSchemaBox, "IDS_CONTROL_VALIDATION_GENERIC_EMPTY_TEXTBOX", false, null))
        {
            return;
        }
        else
        {}
        // The duplicate check ignores case: with "Sales" already listed, typing "sales" shows an
        // error and adds nothing.
        if (this.GetSchemaList().Any(this.IsSameAsNewSchema))
        {
            {
                this.NewSchemaBox.Focus();
                ErrorReporter.ShowError(this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_ADDBUTTONSCHEMAEXISTS_MESSAGE"), this);
                return;
            }
        }
        else
        {}
        // Adds the trimmed text, then clears the box for the next entry.
        this.GetSchemaList().Add(this.GetNewSchemaText());
        this.NewSchemaBox.Text = string.Empty;
    }

    private void OnImportClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            {
                // Reads the schema names through the connector held by this control, not from the
                // edited settings, and without cancellation.
                System.Collections.Generic.List<string> schemas = Morph.CSContracts.DataConnectors.DataAccessorsFactory.CreateReader(this.dataConnector).GetSchemas(System.Threading.CancellationToken.None);
                System.Collections.Generic.List<string> selectedSchemaList = new System.Collections.Generic.List<string>();
                // Cancelling the picker leaves the list unchanged.
                if (!(SchemaPicker.ShowSchemaSelection(schemas, ref selectedSchemaList, this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_INVALIDSCHEMANAME_MESSAGE"), this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_SELECTSCHEMATITLE"), true, System.Windows.Window.GetWindow(this))))
                {
                    {
                        return;
                    }
                }
                else
                {}
                foreach (string schema in selectedSchemaList)
                {
                    // Appends only names not already in the list, ignoring case.
                    if (!(this.GetSchemaList().Contains(schema, System.StringComparer.InvariantCultureIgnoreCase)))
                    {
                            this.GetSchemaList().Add(schema);
                    }
                    else
                    {}
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any exception while reading or picking is logged, then shown with its message
            // inserted into the localized text.
            ErrorLogger.LogException(ex, null);
            ErrorReporter.ShowError(string.Format(this.Localize("IDS_DATASOURCES_LISTUSERCONTROL_SCHEMALOADERROR_MESSAGE"), ex.Message), this);
        }
    }

    private void OnNewSchemaTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        this.UpdateAddButton();
    }

    private void UpdateAddButton()
    {
        // Whitespace-only input counts as empty, because the text is trimmed first.
        this.AddButton.IsEnabled = !(string.IsNullOrEmpty(this.GetNewSchemaText()));
    }

    /// <summary>
    /// Verifies if a string is already contained in the schema list.
    /// </summary>
    /// <param name="schema">The element of the schema list that will be tested.</param>
    /// <returns>True, if the string is already present; false otherwise.</returns>
    private bool IsSameAsNewSchema(string schema)
    {
        // OnAddClick calls this for each listed schema to compare it with the trimmed new text.
        return Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(schema, this.GetNewSchemaText());
    }
}
}
