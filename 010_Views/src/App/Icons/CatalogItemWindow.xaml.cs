/*
 * Edits a new or existing catalog item in a WPF window. ShowWindow passes in the item and its
 * query context and shows the window without blocking. The Loaded handler then copies the item
 * into the controls. OK validates the input, writes the controls back into the item and saves it
 * to the server through a pooled session. Changing the selected result type rebuilds the result
 * options panel, except while values are being loaded. Window placement and the field-mapping
 * layout are read from the global configuration when the window is built and written back when it
 * closes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;

namespace App.Icons
{
  /// <summary>
  /// Window that can be used to create or update a catalog item.
  /// </summary>
  public sealed partial class CatalogItemWindow
  {
    #region Member Variables

    /// <summary>
    /// Shared by every window instance. It is changed only through the compare-exchange loops below
    /// and is raised after every successful save, for updated items as well as new ones.
    /// </summary>
    private static ObjectEventHandler<CatalogItem> s_catalogItemCreated;

    private CatalogItem m_catalogItem;
    private bool m_isQuery;
    private Dataset m_dataset;
    private AnalysisView m_analysisView;
    /// <summary>
    /// True while LoadValuesFromCatalogItem fills the controls, so that OnDescriptionChanged does
    /// not rebuild the result panel in the middle of loading.
    /// </summary>
    private bool m_isLoading;
    /// <summary>
    /// Result object edited by the current options panel: either the item's own Result, or a fresh
    /// one when another result type is selected.
    /// </summary>
    private CatalogResultBase m_catalogResult;
    /// <summary>
    /// Null when CatalogResultOptionsPanel.Create returns no panel for the selected type; the
    /// public getters fall back to false or an empty string.
    /// </summary>
    private CatalogResultOptionsPanel m_resultOptionsPanel;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public CatalogItemWindow()
    {
      InitializeComponent();

      this.Icon = Morph.Global.Icon;

      // Filled before loading so that SetSelectedIconItemFromIconName can select one of these
      // icons.
      m_iconComboBox.ItemsSource = IconLibrary.GetEmbeddedIcons();

      InitializeWindow();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The current catalog item.
    /// </summary>
    public CatalogItem GetCatalogItem()
    {
      return m_catalogItem;
    }
    private void SetCatalogItem(CatalogItem d) { m_catalogItem = d; }

    /// <summary>
    /// True if isQuery.
    /// </summary>
    public bool GetIsQuery() { return m_isQuery; }
    private void SetIsQuery(bool d) { m_isQuery = d; }

    /// <summary>
    /// Analysis dataset, if isQuery.
    /// </summary>
    public Dataset GetDataset() { return m_dataset; }
    private void SetDataset(Dataset d) { m_dataset = d; }

    /// <summary>
    /// Analysis view, if isQuery.
    /// </summary>
    public AnalysisView GetAnalysisView() { return m_analysisView; }
    private void SetAnalysisView(AnalysisView d) { m_analysisView = d; }

    /// <summary>
    /// Loads the values of the catalog item into the controls.
    /// </summary>
    public async void LoadValuesFromCatalogItem()
    {
      // Because this method is async void, the Loaded handler returns at the first await, and the
      // remaining controls are filled only when the directory load completes.
      m_isLoading = true;

      if (m_catalogItem.ParentId != null)
      {
        SetDirectory(await UacDataProvider.CatalogLoadDirectory(m_catalogItem.ParentId.Value, this, null, null, null));
      }
      else
      {
        SetDirectory(null);
      }

      SetItemName(m_catalogItem.Name);
      SetSelectedIconItemFromIconName(m_catalogItem.IconName);
      // Set before LoadResultOptionsPanel, which reads this combo box. Any selection-changed event
      // it raises is ignored because m_isLoading is true.
      SetResultSelectedInDescription(m_catalogItem.ResultType);
      SetDescription(m_catalogItem.Description);
      SetLongDescription(m_catalogItem.LongDescription);

      // The combo box now matches the item's ResultType, so the panel edits the item's existing
      // Result rather than a new object.
      LoadResultOptionsPanel();

      m_visualCriteriaControl.SetCatalogItem(m_catalogItem);

      m_fieldsControl.LoadControl(m_catalogItem.Fields, GetDataset());

      EnableDisableControls();

      m_isLoading = false;
    }

    /// <summary>
    /// Writes the values of the controls to the catalog item.
    /// </summary>
    public void SetValuesToCatalogItem()
    {
      m_catalogItem.Name = GetItemName();
      m_catalogItem.IconName = GetIconNameFromSelectedIconItem();
      m_catalogItem.ResultType = GetResultSelectedInDescription();
      // Makes the panel flush its controls into m_catalogResult before the item takes that object;
      // without this the item would store the older option values.
      m_resultOptionsPanel?.UpdateCatalogResult();
      m_catalogItem.Result = m_catalogResult;
      m_catalogItem.Description = GetDescription();
      m_catalogItem.LongDescription = GetLongDescription();
      // Commits pending edits first so that GetFields includes them.
      m_fieldsControl.CommitChanges();
      m_catalogItem.Fields = m_fieldsControl.GetFields();

      // The AnalysisView is copied only for a query with the design visibility box checked;
      // otherwise the item keeps whatever view it already had.
      if (GetIsQuery() && GetShowFilterParameters())
      {
        m_catalogItem.AnalysisView = GetAnalysisView();
      }
    }

    /// <summary>
    /// True if the file path of the result options matches the server file path of the current project.
    /// </summary>
    public bool IsCurrentProjectPath()
    {
      // The path comparison is case-insensitive, through the static overload.
      return m_resultOptionsPanel != null && IsCurrentProjectPath(m_resultOptionsPanel.GetFilePath());
    }

    /// <summary>
    /// The file path of the result options, or an empty string.
    /// </summary>
    public string GetResultFilePath()
    {
      if (m_resultOptionsPanel == null)
      {
        return string.Empty;
      }
      return m_resultOptionsPanel.GetFilePath();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Called when the window is closing.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      // Runs before base.OnClosing, so placement and layout are saved on every close attempt,
      // including one that a Closing handler cancels.
      SaveConfiguration();

      base.OnClosing(e);
    }

    /// <summary>
    /// Called when the window is closed.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      if (Owner != null)
        Owner.Activate();

      base.OnClosed(e);
    }

    private void OnCatalogItemWindowLoaded(object sender, RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMinimizeButton(this);
      
      // Loading happens here rather than in the constructor because ShowWindow sets the catalog
      // item only after construction.
      LoadValuesFromCatalogItem();
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private async void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
      // Validating first keeps invalid input from ever reaching m_catalogItem. The item object is
      // updated before the save and stays updated if the save fails, in which case the window
      // stays open.
      if (!ValidateValues()) return;

      SetValuesToCatalogItem();

      if (await SaveCatalogItem())
      {
        // Close the window.
        Close();
      }
    }

    private void OnDescriptionChanged(object sender, SelectionChangedEventArgs e)
    {
      // While loading, the result type is being set from the item itself, so nothing is rebuilt.
      if (!m_isLoading)
      {
        LoadResultOptionsPanel();
        EnableDisableControls();
      }
    }

    private void LoadResultOptionsPanel()
    {
      if (m_resultOptionsPanel != null)
      {
        // Removes the previous panel so the grid never holds two.
        m_resultOptionsPanelGrid.Children.Remove(m_resultOptionsPanel);
      }

      // Example: the item is stored with type A and the user picks B, so a new B result is
      // created. Switching back to A reuses the item's stored Result, with its saved options, and
      // the edits made to B are discarded.
      m_catalogResult = m_catalogItem.ResultType == GetResultSelectedInDescription()
          ? m_catalogItem.Result
          : CatalogResultBase.Create(GetResultSelectedInDescription());

      m_resultOptionsPanel = CatalogResultOptionsPanel.Create(m_catalogItem, GetResultSelectedInDescription(), m_catalogResult);
      // When Create returns null, the description text and the grid are left unchanged.
      if (m_resultOptionsPanel != null)
      {
        // Display the description of the selected result.
        m_resultDescriptionTextBlock.Text = HelperUtil.GetDescription(m_catalogResult);

        // Add the result panel to its grid.
        WpfUtil.AddToGrid(m_resultOptionsPanel, m_resultOptionsPanelGrid, 0, 0, 2, 1);
        // The panel is added to the grid first, then filled from the item, then it raises its
        // result-changed notification.
        m_resultOptionsPanel.UpdateResultOptionsFromCatalogItem();
        m_resultOptionsPanel.EventResultChanged();
      }
    }

    private CatalogResultType GetResultSelectedInDescription()
    {
      return m_resultToDisplayInCatalogEnumComboBox.SelectedEnumValue<CatalogResultType>();
    }

    #endregion

    #region Public Static Properties

    /// <summary>
    /// True if the specified path matches the server file path of the current project.
    /// </summary>
    public static bool IsCurrentProjectPath(string path)
    {
      return StringUtil.AreStringsEqualCaseInsensitive(Morph.Global.Project.ServerFilePath, path);
    }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// Show the window.
    /// </summary>
    public static void ShowWindow(CatalogItem catalogItem, bool isQuery, Dataset dataset, AnalysisView analysisView, Window parent)
    {
      // All setters run before Show so that the Loaded handler sees them. Show returns at once,
      // because the window is not modal.
      CatalogItemWindow window = new CatalogItemWindow();
      window.SetCatalogItem(catalogItem);
      window.SetIsQuery(isQuery);
      window.SetDataset(dataset);
      window.SetAnalysisView(analysisView);
      window.Owner = parent;
      window.Show();
    }

    /// <summary>
    /// Called when a new catalog item is created.
    /// </summary>
    public static void AddCatalogItemCreatedHandler(ObjectEventHandler<CatalogItem> handler)
    {
      // Lock-free add: a combined delegate is built from a snapshot and installed only if the
      // field still holds that snapshot. Otherwise the loop retries with the value another thread
      // stored.
      ObjectEventHandler<CatalogItem> catalogItemCreated = s_catalogItemCreated;
      ObjectEventHandler<CatalogItem> comparand, value;
      do
      {
        comparand = catalogItemCreated;
        value = (ObjectEventHandler<CatalogItem>)Delegate.Combine(comparand, handler);
        catalogItemCreated = System.Threading.Interlocked.CompareExchange(ref s_catalogItemCreated, value, comparand);
      } while (catalogItemCreated != comparand);
    }
    /// <summary>
    /// Called when a new catalog item is created.
    /// </summary>
    public static void RemoveCatalogItemCreatedHandler(ObjectEventHandler<CatalogItem> handler)
    {
      ObjectEventHandler<CatalogItem> catalogItemCreated = s_catalogItemCreated;
      ObjectEventHandler<CatalogItem> comparand, value;
      do
      {
        comparand = catalogItemCreated;
        // If the handler is not in the list, the list is unchanged. Removing the last handler
        // leaves the field null.
        value = (ObjectEventHandler<CatalogItem>)Delegate.Remove(comparand, handler);
        catalogItemCreated = System.Threading.Interlocked.CompareExchange(ref s_catalogItemCreated, value, comparand);
      } while (catalogItemCreated != comparand);
    }

    /// <summary>
    /// Called after a new catalog item has been successfully created.
    /// </summary>
    protected static void OnCatalogItemCreated(object sender, ObjectEventArgs<CatalogItem> e)
    {
      // Copying to a local means a concurrent remove between the null check and the call cannot
      // cause a null invocation.
      var handler = s_catalogItemCreated;
      if (handler != null) handler(sender, e);
    }
    /// <summary>
    /// Called after a new catalog item has been successfully created.
    /// </summary>
    protected static void OnCatalogItemCreated(object sender, CatalogItem e)
    {
      OnCatalogItemCreated(sender, new ObjectEventArgs<CatalogItem>(e));
    }

    #endregion

    #region Private Methods

    private void InitializeWindow()
    {
      // Reads the same configuration object that SaveConfiguration writes on closing.
      CatalogItemWindowConfiguration configuration = Morph.Global.Configuration.CatalogConfiguration.GetCatalogItemWindowConfiguration();

      ConfigurationUtil.ReadWindowLocationAndSize(this, configuration.GetMainWindow());

      // Load the field mapping control from the configuration.
      m_fieldsControl.LoadFromConfiguration(configuration.GetFieldMappingControlConfiguration());
    }

    private void SaveConfiguration()
    {
      CatalogItemWindowConfiguration configuration = Morph.Global.Configuration.CatalogConfiguration.GetCatalogItemWindowConfiguration();

      ConfigurationUtil.SaveWindowLocationAndSize(this, configuration.GetMainWindow());

      // Write the field mapping control to the configuration.
      configuration.SetFieldMappingControlConfiguration(m_fieldsControl.GetConfiguration());
    }

    /// <summary>
    /// Returns true on success. On any failure it logs the error, shows a message and returns false
    /// instead of throwing. The finally block restores the cursor and the OK button on both paths.
    /// </summary>
    private async Task<bool> SaveCatalogItem()
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        // Disabling OK stops a second click from starting another save while this one awaits.
        WpfUtil.EnableControls(false, m_okButton);

        IPooledSession pooledSession = await SessionPoolProvider.GetSessionPool().GetOrOpenSessionAsync(ServerLinkManager.GetServerLink(), CancellationToken.None);

        bool isNewItem = m_catalogItem.IsNew;
        // An existing item counts as moved when its stored ParentId differs from the selected
        // directory's Id, where no selection gives null. Example: ParentId 5 with directory 7
        // selected means moved; ParentId null with no directory means not moved. A new item is
        // placed through the create call's directory argument instead.
        bool itemWasMoved = isNewItem ? false : m_catalogItem.ParentId != GetDirectory()?.Id;

        FSharpResult<CatalogItem, Exception> result;
        if (isNewItem)
        {
          // Invoke the catalog item server web method.
          result = await pooledSession.ApiClient.CatalogCreateItem(pooledSession.Session, m_catalogItem, GetDirectory()?.Id, default(CancellationToken));
        }
        else
        {
          // Invoke the catalog item server web method.
          result = await pooledSession.ApiClient.CatalogUpdateItem(pooledSession.Session, m_catalogItem, default(CancellationToken));
        }

        if (result.IsOk)
        {
          // Takes the server's Id, which a newly created item does not yet have locally.
          m_catalogItem.Id = result.ResultValue.Id;

          if (itemWasMoved)
          {
            // The move result replaces the create or update result, so the checks that follow
            // apply to the move.
            result = await pooledSession.ApiClient.CatalogMoveItem(pooledSession.Session, m_catalogItem, GetDirectory(), default(ExtendedMorphServerApiClient.OnConflict), default(CancellationToken));
          }

          if (result.IsOk)
          {
            // A plain update keeps its ParentId; only a creation or a move takes the parent from
            // the server.
            if (itemWasMoved || isNewItem)
            {
              m_catalogItem.ParentId = result.ResultValue.ParentId;
            }

            Mouse.OverrideCursor = null;

            OnCatalogItemCreated(this, m_catalogItem);
          }
          else
          {
            // Errors are thrown so that the single catch block handles logging and display.
            throw result.ErrorValue;
          }
        }
        else if (result.IsError)
        {
          throw result.ErrorValue;
        }

        return true;
      }
      catch (Exception e)
      {
        // Cleared before the message is shown, so the dialog does not appear under a wait cursor.
        Mouse.OverrideCursor = null;
        ExceptionUtil.LogException(e, "Error trying to create the catalog item: " + m_catalogItem.Name);

        ErrorReporter.DisplayMessageForWindow(e, "Error trying to save the catalog item.", this);

        return false;
      }
      finally
      {
        WpfUtil.EnableControls(true, m_okButton);
        Mouse.OverrideCursor = null;
      }
    }

    private void ShowErrorTab()
    {
      m_tabControl.SelectedItem = m_tabControlItemDescription;
    }

    private void ShowOptionsTab()
    {
      m_tabControl.SelectedItem = m_tabControlItemOptions;
    }

    private void EnableDisableControls()
    {
      // The Options tab is hidden for workflow result types.
      WpfUtil.SetVisibility(!CatalogResultBase.IsWorkflow(GetResultSelectedInDescription()), m_tabControlItemOptions);
      // The design visibility box is shown only for queries, matching the check in
      // SetValuesToCatalogItem.
      WpfUtil.SetVisibility(GetIsQuery(), m_designVisibilityField);
    }

    private bool GetShowFilterParameters()
    {
      return m_designVisibilityField.IsChecked.Value;
    }

    #region Validation Methods

    /// <summary>
    /// Checks run in order and stop at the first failure, after switching to the tab that holds the
    /// failing control: the fields control uses the Options tab, and every other check uses the
    /// Description tab.
    /// </summary>
    private bool ValidateValues()
    {
      if (!m_nameTextBox.CheckIsEmpty("Catalog Item name is required.", false, () => ShowErrorTab())) return false;

      if (string.IsNullOrEmpty(GetIconNameFromSelectedIconItem()))
      {
        ShowErrorTab();
        m_iconComboBox.Focus();
        ErrorReporter.DisplayMessage("You must select an icon to diplay in the catalog.", m_iconComboBox);
        return false;
      }

      // Panel validation is skipped when the selected type has no panel.
      if (m_resultOptionsPanel != null && !m_resultOptionsPanel.ValidateValues(() => ShowErrorTab())) return false;

      if (!m_descriptionTextBox.CheckIsEmpty("Catalog Item description is required.", false, () => ShowErrorTab())) return false;

      if (!m_fieldsControl.ValidateControl(() => ShowOptionsTab())) return false;

      return true;
    }

    #endregion

    private CatalogDirectory GetDirectory()
    {
      return m_directorySelectionControl.GetCatalogDirectory();
    }
    private void SetDirectory(CatalogDirectory d)
    {
      m_directorySelectionControl.SetCatalogDirectory(d);
    }

    #region UI Handling Methods

    private string GetItemName()
    {
      return m_nameTextBox.Text.Trim();
    }
    private void SetItemName(string d)
    {
      m_nameTextBox.Text = d;
    }

    private string GetIconNameFromSelectedIconItem()
    {
      // Returns null when nothing is selected, which ValidateValues rejects.
      return (m_iconComboBox.SelectedItem as IconItem)?.Name;
    }
    private void SetSelectedIconItemFromIconName(string d)
    {
      // A null or empty name clears the selection; otherwise the name is looked up among the
      // embedded icons loaded in the constructor.
      m_iconComboBox.SelectedItem = string.IsNullOrEmpty(d) ? null : IconLibrary.GetEmbeddedIcon(d);
    }

    private string GetDescription()
    {
      return m_descriptionTextBox.Text.Trim();
    }
    private void SetDescription(string d)
    {
      m_descriptionTextBox.Text = d;
    }

    private string GetLongDescription()
    {
      return m_longDescriptionTextBox.Text.Trim();
    }
    private void SetLongDescription(string d)
    {
      m_longDescriptionTextBox.Text = d;
    }

    #endregion

    #endregion
  }
}
