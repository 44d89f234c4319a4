/*
 * A modal WPF dialog edits one catalog item. ShowItemDialog hands it the item, dataset and
 * analysis options before showing it. The Loaded handler runs LoadFormAsync, which copies the item
 * into the controls and builds content and result views that depend on the result type. OK runs
 * ValidateForm, then ApplyChanges, then SaveAsync, in that order. The content view is rebuilt
 * whenever the result type changes after loading, and a static itemSaved delegate shared by every
 * instance is raised after each successful save.
 */
#pragma warning disable CS1591
namespace Views
{
internal sealed partial class CatalogItemDialog : DialogWindowBase
{
  /// <summary>
  /// The caller's own object. ApplyChanges writes to it before SaveAsync runs, so the edits are
  /// already on it even when the save returns false.
  /// </summary>
  private Morph.CSContracts.Catalog.CatalogItem catalogItem;
  private bool analysisEnabled;
  private Morph.FSContracts.Dataset dataset;
  private Morph.CSContracts.Analysis.AnalysisView analysisView;
  private System.Windows.Controls.TabItem contentTab;
  private System.Windows.Controls.TabItem resultTab;
  /// <summary>
  /// True while LoadFormAsync fills the controls. This stops OnResultTypeChanged from rebuilding
  /// the content view when SetResultType changes the combo's selection during loading.
  /// </summary>
  private bool loading;
  private ResultViewControl resultView;
  /// <summary>
  /// Result object behind the current content view. It is the item's stored result while the
  /// selected type matches the stored type, and a fresh one otherwise. ApplyChanges copies it to
  /// the item.
  /// </summary>
  private Morph.CSContracts.Catalog.Results.CatalogResultBase result;
  private ContentViewControl contentView;
  /// <summary>
  /// Static, so handlers added through AddItemSaved hear saves from every dialog instance, not just
  /// one.
  /// </summary>
  private static Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> itemSaved;
  public CatalogItemDialog()
  {
    InitializeComponent();
    IconBox.ItemsSource = IconCatalog.ebe();
    // Settings are read in the constructor, before ShowItemDialog sets the item. This way the
    // fields editor already has its stored settings when LoadFormAsync fills it.
    ReadSettings();
  }
  
  public Morph.CSContracts.Catalog.CatalogItem GetCatalogItem()
  {
    return catalogItem;
  }
  private void SetCatalogItem(Morph.CSContracts.Catalog.CatalogItem value)
  {
    catalogItem = value;
  }
  
  public bool IsAnalysisEnabled()
  {
    return analysisEnabled;
  }
  private void SetAnalysisEnabled(bool value)
  {
    analysisEnabled = value;
  }
  
  public Morph.FSContracts.Dataset GetDataset()
  {
    return dataset;
  }
  private void SetDataset(Morph.FSContracts.Dataset value)
  {
    dataset = value;
  }
  
  public Morph.CSContracts.Analysis.AnalysisView GetAnalysisView()
  {
    return analysisView;
  }
  private void SetAnalysisView(Morph.CSContracts.Analysis.AnalysisView value)
  {
    analysisView = value;
  }
  
  protected override void OnInitialized(System.EventArgs e)
  {
    base.OnInitialized(e);
    // Manual sizing makes the window use its Width and Height instead of fitting its content. The
    // grip lets the user resize it.
    SizeToContent = System.Windows.SizeToContent.Manual;
    ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
  }
  
  protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
  {
    // Runs on every close, through OK or the close button, so the window size and the fields
    // editor settings are stored in both cases.
    SaveSettings();
    base.OnClosing(e);
  }
  
  protected override void OnClosed(System.EventArgs e)
  {
    contentView?.__n62c5cfb3588ea3eb9a03ada6();
    // Hands activation back to the owner window, if there is one, once this modal window is gone.
    Owner?.Activate();
    base.OnClosed(e);
  }
  
  private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
  {
    Morph.Wpf.Common.Utils.WpfUtil.RemoveWindowMinimizeButton((System.Windows.Window)this);
    // LoadFormAsync is async void and is not awaited. The controls are filled after the folder
    // lookup finishes, while the window is already visible.
    LoadFormAsync();
  }
  
  private async void OnTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
  {
    if (resultTab != null && Tabs.SelectedItem == resultTab && resultView != null)
    {
      // The await hands control back to the dispatcher, so the call below runs after the tab
      // switch has been processed.
      await System.Threading.Tasks.Task.Delay(1);
      
      resultView.__n0458fc0abef40f0f792402cd(contentView);
    }
  }
  
  private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
  {
    Close();
  }
  
  private async void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
  {
    // Validation comes first so nothing is written to the item when a check fails. DialogResult,
    // which closes the window, is set only when the save succeeds; otherwise the dialog stays open
    // for another try.
    if (ValidateForm())
    {
      ApplyChanges();
      
      if (await SaveAsync())
      {
        DialogResult = true;
      }
    }
  }
  
  public async void LoadFormAsync()
  {
    loading = true;
    
    Morph.CSContracts.Catalog.CatalogDirectory folder = null;
    // The parent folder is looked up only when the item has a ParentId. Otherwise the selector
    // gets null.
    if (GetCatalogItem().ParentId.HasValue)
    {
      folder = await CatalogService.kmt(GetCatalogItem().ParentId.Value, (System.Windows.Window)this, null, null, null);
    }
    SetFolder(folder);
    
    SetItemName(GetCatalogItem().Name);
    SetIconName(GetCatalogItem().IconName);
    // Must come before CreateContentView, which reads the selected type back from the combo.
    SetResultType(GetCatalogItem().ResultType);
    SetDescription(GetCatalogItem().Description);
    SetLongDescription(GetCatalogItem().LongDescription);
    // The content view is created before the result view because the result tab's position depends
    // on whether a content tab exists.
    CreateContentView();
    SourcePanel.acsy(GetCatalogItem());
    FieldsEditor.aijf(GetCatalogItem().Fields, GetDataset());
    CreateResultView();
    UpdateVisibility();
    // Cleared only after every control is filled, so later type changes rebuild the content view.
    loading = false;
  }
  
  public void ApplyChanges()
  {
    GetCatalogItem().Name = GetItemName();
    GetCatalogItem().IconName = GetIconName();
    GetCatalogItem().ResultType = GetResultType();
    // Both views are called before the item's Result is replaced with the dialog's result object.
    contentView?.__neb25b7460ac5a8d091273786();
    resultView?.__neb25b7460ac5a8d091273786();
    GetCatalogItem().Result = result;
    GetCatalogItem().Description = GetDescription();
    GetCatalogItem().LongDescription = GetLongDescription();
    FieldsEditor.aiih();
    // aiih is called on the editor before its fields are read back with aije.
    GetCatalogItem().Fields = FieldsEditor.aije();
    
    // The item's AnalysisView changes only when analysis is enabled and the box is checked.
    // Otherwise the existing value is left as it was.
    if (IsAnalysisEnabled() && GetAnalysisChecked())
    {
      GetCatalogItem().AnalysisView = GetAnalysisView();
    }
  }
  
  /// <summary>
  /// Checks run in order: name, icon, content view, result view, fields. The method stops at the
  /// first failure. Each view check receives an action that selects its tab, so the failing input
  /// can be brought into view.
  /// </summary>
  private bool ValidateForm()
  {
    if (!NameBox.agiy(ResourceStrings.hzz(-1197710463), false, null, false))
    {
      return false;
    }
    
    if (string.IsNullOrEmpty(GetIconName()))
    {
      IconBox.Focus();
      
      MessageDisplay.jdc(ResourceStrings.hzz(-1197654925), (System.Windows.DependencyObject)IconBox);
      return false;
    }
    
    if (contentView != null && !contentView.__n1a851b54a9d849caaef7b60b(new System.Action(SelectContentTab)))
    {
      return false;
    }
    
    // Comparing with false treats a missing result view as valid, because null is not equal to
    // false.
    if (resultView?.__n1a851b54a9d849caaef7b60b(new System.Action(SelectResultTab)) == false)
    {
      return false;
    }
    
    if (!FieldsEditor.aiig(new System.Action(SelectFieldsTab)))
    {
      return false;
    }
    
    return true;
  }
  
  private void UpdateVisibility()
  {
    // The Fields tab is hidden for workflow, metric and remote-folder types. The analysis check
    // box is shown only when analysis is enabled for this dialog.
    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(GetResultType()) && !Morph.CSContracts.Catalog.Results.CatalogResultBase.IsMetric(GetResultType()) && !Morph.CSContracts.Catalog.Results.CatalogResultBase.IsRemoteFolder(GetResultType()), new System.Windows.UIElement[]{FieldsTab});
    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(IsAnalysisEnabled(), new System.Windows.UIElement[]{AnalysisCheck});
  }
  
  private void SelectContentTab()
  {
    // Falls back to DefaultTab when the content view sits in the grid rather than in its own tab.
    Tabs.SelectedItem = contentTab ?? DefaultTab;
  }
  
  private void SelectResultTab()
  {
    if (resultTab != null)
    {
      Tabs.SelectedItem = resultTab;
    }
  }
  
  private void SelectFieldsTab()
  {
    Tabs.SelectedItem = FieldsTab;
  }
  
  private bool GetAnalysisChecked()
  {
    // IsChecked.Value throws if IsChecked is null, so this depends on the check box never being in
    // the indeterminate state.
    return AnalysisCheck.IsChecked.Value;
  }
  private void SetAnalysisChecked(bool value)
  {
    AnalysisCheck.IsChecked = value;
  }
  
  private void CreateResultView()
  {
    // The result view is chosen from the item's stored ResultType, not from the combo. It is
    // created once and is not rebuilt when the type changes.
    resultView = ResultViewControl.prs(GetCatalogItem().ResultType);
    
    if (resultView != null)
    {
      resultTab = new System.Windows.Controls.TabItem{Header = resultView.__n7a22e9ecbfdf4fba97da5aec(), Content = resultView, Style = (System.Windows.Style)FindResource(ResourceStrings.hzz(-1197710736))};
      // Places the result tab right after the content tab. Without a content tab it goes at index
      // 1; with one, the content tab holds 1 and the result tab takes 2.
      Tabs.Items.Insert((contentTab == null) ? 1 : 2, resultTab);
      resultView.Margin = new System.Windows.Thickness(10);
      resultView.prr(GetCatalogItem().Result);
    }
  }
  
  private void OnResultTypeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
  {
    if (!loading)
    {
      CreateContentView();
      UpdateVisibility();
    }
  }
  
  private void CreateContentView()
  {
    // The old view is removed from wherever it was placed, either the grid or its own tab, before
    // a new one is built.
    if (contentView != null)
    {
      if (!contentView.__n4bab2fe79c95378400f6835c())
      {
        ContentGrid.Children.Remove((System.Windows.UIElement)contentView);
      }
      else
      {
        Tabs.Items.Remove(contentTab);
        
        contentTab = null;
      }
    }
    // Say the stored type is Image. Picking Graph creates a new result, and picking Image again
    // brings back the stored result. A result made for a discarded choice is not kept.
    result = (GetCatalogItem().ResultType == GetResultType()) ? GetCatalogItem().Result : Morph.CSContracts.Catalog.Results.CatalogResultBase.Create(GetResultType());
    DescriptionText.Text = Morph.CSContracts.Util.HelperUtil.GetDescription(result);
    contentView = ContentViewControl.nij(GetCatalogItem(), GetResultType(), result);
    
    if (contentView != null)
    {
      if (!contentView.__n4bab2fe79c95378400f6835c())
      {
        Morph.Wpf.Common.Utils.WpfUtil.AddToGrid((System.Windows.UIElement)contentView, ContentGrid, 0, 0, 2, 1);
      }
      else
      {
        contentTab = new System.Windows.Controls.TabItem{Header = contentView.__n7a22e9ecbfdf4fba97da5aec(), Content = contentView, Style = (System.Windows.Style)FindResource(ResourceStrings.hzz(-1197710736))};
        contentView.Margin = new System.Windows.Thickness(10);
        // A new content tab always goes at index 1, right after the first tab.
        Tabs.Items.Insert(1, contentTab);
      }
      contentView.__nb64f09e78140725656feb36c();
      // Each rebuilt view is subscribed here, so file changes can fill an empty name.
      contentView.nih(new Morph.CSContracts.StringEventHandler(OnContentFileChanged));
    }
  }
  
  private void OnContentFileChanged(object sender, Morph.CSContracts.StringEventArgs e)
  {
    // The name is filled from the file name only while the item has no stored name and the name box
    // is empty, so a name the user already gave is kept.
    if (string.IsNullOrEmpty(GetCatalogItem().Name) && string.IsNullOrEmpty(GetItemName()))
    {
      NameBox.Text = Morph.CSContracts.Util.FileSystemUtil.SafeGetFileNameWithoutExtension(e.Value);
    }
  }
  
  private Morph.CSContracts.Catalog.CatalogResultType GetResultType()
  {
    return ResultTypeBox.SelectedEnumValue<Morph.CSContracts.Catalog.CatalogResultType>();
  }
  private void SetResultType(Morph.CSContracts.Catalog.CatalogResultType value)
  {
    // The types offered depend on the group of the item's stored type. For example, a dataset item
    // can switch among Unknown, Image and Graph, while a file item can switch only between the
    // Excel and Word types.
    if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsDataset(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.Unknown, Morph.CSContracts.Catalog.CatalogResultType.Image, Morph.CSContracts.Catalog.CatalogResultType.Graph});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsFile(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.ExcelWorkbook, Morph.CSContracts.Catalog.CatalogResultType.WordDocument});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsUrl(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.Url, Morph.CSContracts.Catalog.CatalogResultType.ImageUrl});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.Script});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsRemoteFolder(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.Directory});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsMetric(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.Metric});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsTableauAsset(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.TableauAsset});
    }
    else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsPowerBiAsset(GetCatalogItem().ResultType))
    {
      ResultTypeBox.InitializeInclude<Morph.CSContracts.Catalog.CatalogResultType>(value, new Morph.CSContracts.Catalog.CatalogResultType[]{Morph.CSContracts.Catalog.CatalogResultType.PowerBiAsset});
    }
    // The combo is enabled only when it has more than one choice. A workflow item, offered only
    // Script, cannot change type.
    Morph.Wpf.Common.Utils.WpfUtil.EnableControls((ResultTypeBox.Items.Count > 1), new System.Windows.UIElement[]{ResultTypeBox});
  }
  
  private Morph.CSContracts.Catalog.CatalogDirectory GetFolder()
  {
    return FolderSelector.aalv();
  }
  private void SetFolder(Morph.CSContracts.Catalog.CatalogDirectory value)
  {
    FolderSelector.aalw(value);
  }
  
  private string GetItemName()
  {
    // Trimmed, so a name made only of spaces reads as empty.
    return NameBox.Text.Trim();
  }
  private void SetItemName(string value)
  {
    NameBox.Text = value;
  }
  
  private string GetIconName()
  {
    return (IconBox.SelectedItem as IconItem)?.Name;
  }
  private void SetIconName(string value)
  {
    // An empty icon name leaves nothing selected, which ValidateForm then rejects.
    IconBox.SelectedItem = string.IsNullOrEmpty(value) ? null : IconCatalog.ebk(value);
  }
  
  private string GetDescription()
  {
    return DescriptionBox.Text.Trim();
  }
  private void SetDescription(string value)
  {
    DescriptionBox.Text = value;
  }
  
  private string GetLongDescription()
  {
    return LongDescriptionBox.Text.Trim();
  }
  private void SetLongDescription(string value)
  {
    LongDescriptionBox.Text = value;
  }
  
  private async System.Threading.Tasks.Task<bool> SaveAsync()
  {
    // OK stays disabled while the save is awaited, so a second click cannot start another save.
    Morph.Wpf.Common.Utils.WpfUtil.EnableControls(false, new System.Windows.UIElement[]{OkButton});
    
    bool saved = await CatalogService.kne(GetCatalogItem(), GetFolder(), (System.Windows.Window)this);
    
    Morph.Wpf.Common.Utils.WpfUtil.EnableControls(true, new System.Windows.UIElement[]{OkButton});
    
    if(saved)
    {
      // Raised only after a successful save, through the static delegate, so every subscriber
      // hears it.
      RaiseItemSaved(this, GetCatalogItem());
    }
    
    return saved;
  }
  
  private void ReadSettings()
  {
    CatalogSettings catalogSettings = Morph.Global.Configuration.CatalogConfiguration.ecr();
    
    Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize((System.Windows.Window)this, catalogSettings.hvx());
    
    FieldsEditor.aijm(catalogSettings.hvz());
  }
  private void SaveSettings()
  {
    CatalogSettings catalogSettings = Morph.Global.Configuration.CatalogConfiguration.ecr();
    
    Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize((System.Windows.Window)this, catalogSettings.hvx());
    
    catalogSettings.hwa(FieldsEditor.aijl());
  }
  
  public static bool ShowItemDialog(Morph.CSContracts.Catalog.CatalogItem item, bool analysisEnabled, Morph.FSContracts.Dataset dataset, Morph.CSContracts.Analysis.AnalysisView analysisView, System.Windows.Window owner)
  {
    bool analysisChecked = false;
    // Uses a local flag, so the checked state is not returned to the caller.
    return ShowItemDialog(item, ref analysisChecked, analysisEnabled, dataset, analysisView, owner);
  }
  public static bool ShowItemDialog(Morph.CSContracts.Catalog.CatalogItem item, ref bool analysisChecked, bool analysisEnabled, Morph.FSContracts.Dataset dataset, Morph.CSContracts.Analysis.AnalysisView analysisView, System.Windows.Window owner)
  {
    CatalogItemDialog dialog = new CatalogItemDialog();
    dialog.SetCatalogItem(item);
    dialog.SetAnalysisEnabled(analysisEnabled);
    dialog.SetDataset(dataset);
    dialog.SetAnalysisView(analysisView);
    dialog.SetAnalysisChecked(analysisChecked);
    dialog.Owner = owner;
    
    // A dialog closed without a result gives null, which is treated as false.
    bool accepted = dialog.ShowDialog().GetValueOrDefault();
    if (accepted)
    {
      // Written back only when the dialog was accepted. Otherwise the caller's value is left
      // unchanged.
      analysisChecked = dialog.GetAnalysisChecked();
    }
    return accepted;
  }
  public static void AddItemSaved(Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> handler)
  {
    // Adds the handler without a lock. The combined delegate is stored only if itemSaved still
    // holds the value it was built from. If another thread changed it in between, the loop retries
    // with the newer value.
    Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> current = itemSaved;
    for (; ; )
    {
      Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> previous = current;
      Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> combined = (Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem>)System.Delegate.Combine(previous, handler);
      current = System.Threading.Interlocked.CompareExchange<Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem>>(ref itemSaved, combined, previous);
      if (object.ReferenceEquals(current, previous))
      {
        break;
      }
    }
  }
  public static void RemoveItemSaved(Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> handler)
  {
    // Same loop as AddItemSaved, but removes the handler. Removing a handler that was never added
    // leaves the list unchanged.
    Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> current = itemSaved;
    for (; ; )
    {
      Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> previous = current;
      Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> remaining = (Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem>)System.Delegate.Remove(previous, handler);
      current = System.Threading.Interlocked.CompareExchange<Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem>>(ref itemSaved, remaining, previous);
      if (object.ReferenceEquals(current, previous))
      {
        break;
      }
    }
  }
  protected static void RaiseItemSaved(object sender, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> args)
  {
    // Reads the static delegate once. With no subscribers nothing is called.
    itemSaved?.Invoke(sender, args);
  }
  protected static void RaiseItemSaved(object sender, Morph.CSContracts.Catalog.CatalogItem item)
  {
    RaiseItemSaved(sender, new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(item));
  }
}
}
#pragma warning restore CS1591
