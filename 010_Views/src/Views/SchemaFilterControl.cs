/*
 * Edits a database connector's schema filter: an on/off switch, an include-or-exclude mode, and an
 * editable list of schema names. SetConnector stores the connector and copies its settings into
 * the controls. The list box is bound straight to a cloned collection, so typing, adding and
 * deleting change only that clone. ValidateSchemas is meant to run before ApplyChanges or
 * CopySettingsTo, which write the three settings back. Schema names can be typed by hand or picked
 * from a list read from the database.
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
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed partial class SchemaFilterControl : UserControl
  {
    /// <summary>
    /// Source of the initial settings, the default target of ApplyChanges, and the connection used
    /// to fetch schema names; it is null until SetConnector is called.
    /// </summary>
    DbDataConnectorBase _connector;


    public SchemaFilterControl()
    {
      InitializeComponent();

      // GetFilterMode casts the selected index straight to FilterSchemasMode, so these two items
      // must stay in the order of that enum's values.
      filterModeSelector.AddItems(new string[] { ResourceStrings.Lookup(1419678670), ResourceStrings.Lookup(1419678686) });
      UpdateUI();
    }


    #region Public methods

    public void LoadFromConnector()
    {
      if (_connector != null)
      {
        SetFilterEnabled(_connector.FilterSchemas);
        SetFilterMode(_connector.FilterSchemasMode);
        // A clone is bound so that list edits do not reach the connector before ApplyChanges.
        SetSchemas(_connector.Schemas.Clone());
      }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: a disabled filter always passes, Include
    /// mode with an empty list fails, then any blank entry fails, then each item's text box is
    /// validated.
    /// </summary>
    public bool ValidateSchemas(Action activateInvalidControlAction)
    {
      if (!IsFilterEnabled())
      {
        return true;
      }

      if (GetFilterMode() == FilterSchemasMode.Include && !GetSchemas2().Any())
      {
        activateInvalidControlAction?.Invoke();
        schemaInput.Focus();
        MessageService.ShowError(ResourceStrings.Lookup(1419678702), null);
        return false;
      }

      foreach (string str in GetSchemas2())
      {
        if (string.IsNullOrWhiteSpace(str))
        {
          activateInvalidControlAction?.Invoke();
          // The blank item's text box is found and highlighted so the user can see which row is
          // empty.
          ItemHighlighter.Highlight(schemaList, str, ResourceStrings.Lookup(1419678630));
          MessageService.ShowError(ResourceStrings.Lookup(1419678646), null);
          return false;
        }
      }

      if (!ValidationHelper.ValidateAll(GetSchemas2(), p => GetTextBoxForItem(p), ResourceStrings.Lookup(1419678807), activateInvalidControlAction))
      {
        return false;
      }

      return true;
    }

    public void ApplyChanges()
    {
      CopySettingsTo(_connector);
    }
    
    public void CopySettingsTo(DbDataConnectorBase connector)
    {
      connector.FilterSchemas = IsFilterEnabled();
      connector.FilterSchemasMode = GetFilterMode();
      // Hands over a copy of the bound collection, so later edits in the list do not reach this
      // connector.
      connector.Schemas = GetSchemas2().Clone();
    }

    #endregion


    #region Private methods

    void cbFilterSchemas_Click(object sender, RoutedEventArgs e)
    {
      WpfUtil.SetVisibility(IsFilterEnabled(), filterPanel, filterHintPanel);
    }

    void ibDelete_Click(object sender, RoutedEventArgs e)
    {
      ImageButton ib = (ImageButton)sender;
      // Each row's delete button carries its schema string in Tag.
      GetSchemas2().Remove((string)ib.Tag);
    }

    void ibAdd_Click(object sender, RoutedEventArgs e)
    {
      if (!ValidationHelper.ValidateTextBox(schemaInput, ResourceStrings.Lookup(1419660237), false, null))
      {
        return;
      }

      // The comparison ignores case, so typing "sales" is rejected when "Sales" is already listed.
      if (GetSchemas2().Any(IsSchemaInTextBox))
      {
        schemaInput.Focus();
        MessageService.ShowError(ResourceStrings.Lookup(1419678817), null);
        return;
      }

      GetSchemas2().Add(GetSchemaText());
      // Clearing the input readies it for the next name.
      schemaInput.Text = string.Empty;
    }

    void ibGetSchemas_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Names are read through the stored connector, not through the unsaved settings shown in
        // the control.
        List<string> schemas = DataAccessorsFactory.CreateReader(_connector).GetSchemas(CancellationToken.None);
        List<string> itemsToAdd = new List<string>();

        if (!ItemSelectionWindow.ShowSelectionDialog(schemas, ref itemsToAdd, ResourceStrings.Lookup(1419678742), ResourceStrings.Lookup(1419678753), WpfUtil.FindParentByType<Window>(this)))
        {
          return;
        }

        foreach (string itemToAdd in itemsToAdd)
        {
          // Picked names already in the list in any letter case are skipped, so repeated fetches
          // add no duplicates.
          if (!GetSchemas2().Contains(itemToAdd, StringComparer.InvariantCultureIgnoreCase))
          {
            GetSchemas2().Add(itemToAdd);
          }
        }
      }
      catch (Exception ex)
      {
        ErrorReporter.Report(ex, null);
        MessageService.ShowError(ResourceStrings.Lookup(1419678778) + ex.Message, null);
      }
    }

    void tb_TextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateUI();
    }

    /// <summary>
    /// The row's index is found from the text box's enclosing item container, and the trimmed text
    /// is written into the bound collection at that index.
    /// </summary>
    void tbItem_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox textBox = (TextBox)sender;
      ContentPresenter presenter = WpfUtil.FindParentByType<ContentPresenter>(textBox);
      int index = schemaList.ItemContainerGenerator.IndexFromContainer(presenter);
      string text = textBox.Text.Trim();

      // The entry is written only when the trimmed text differs, so an unchanged edit leaves the
      // collection alone.
      if (GetSchemas2()[index] != text)
      {
        GetSchemas2()[index] = text;
      }
    }

    void UpdateUI()
    {
      // The add button is enabled only while the trimmed input is non-empty; spaces alone keep it
      // disabled.
      addButton.IsEnabled = !string.IsNullOrEmpty(GetSchemaText());
    }

    Control GetTextBoxForItem(string item)
    {
      return WpfUtil.FindItemControl<TextBox>(schemaList, item, ResourceStrings.Lookup(1419678630), false);
    }

    bool IsSchemaInTextBox(string schema)
    {
      return StringUtil.AreStringsEqualCaseInsensitive(schema, GetSchemaText());
    }

    #endregion


    #region Properties

    public DbDataConnectorBase GetConnector()
    {
      return _connector;
    }

    public void SetConnector(DbDataConnectorBase connector)
    {
      _connector = connector;
      LoadFromConnector();
    }

    public bool IsFilterEnabled()
    {
      return filterCheckBox.IsChecked.Value;
    }

    public void SetFilterEnabled(bool value)
    {
      filterCheckBox.IsChecked = value;
    }

    public FilterSchemasMode GetFilterMode()
    {
      return (FilterSchemasMode)filterModeSelector.GetSelectedIndex();
    }

    public void SetFilterMode(FilterSchemasMode value)
    {
      filterModeSelector.SetSelectedIndex((int)value);
    }

    public StringCollection GetSchemas2()
    {
      return (StringCollection)schemaList.ItemsSource;
    }

    public void SetSchemas(StringCollection value)
    {
      schemaList.ItemsSource = value;
    }

    public string GetSchemaText()
    {
      return schemaInput.Text.Trim();
    }

    #endregion
  }
}
