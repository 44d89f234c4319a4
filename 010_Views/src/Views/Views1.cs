namespace Views {
   internal sealed class ActionTypePage : NotifyingUserControl, System.Windows.Markup.IComponentConnector {
      internal ActionTypeListControl ActionTypeListControl;
      private bool __contentLoaded;

      public ActionTypePage() {
         this.InitializeComponent();
         return;
      }

      public override void OnLoaded() {
         PopulateActionTypes(this.ActionTypeListControl, ActionRegistry.GetFileImportActions());
         return;
      }

      private void OnActionTypeActivated(object b, System.EventArgs d) {
         if (TryAddAction()) {
            OnContentChanged(System.EventArgs.Empty);
         }
         return;
      }

      private void OnActionTypeSelected(object b, System.EventArgs d) {
         return;
      }

      [System.Runtime.CompilerServices.SpecialName]
      public override string GetDescription() {
         return (ResourceStrings.ResolveString(548665704));
      }

      public bool TryAddAction() {
         if (ActionTypeListControl.GetSelectedActionType() is not null) {
            return AddAction(ActionTypeListControl.GetSelectedActionType());
         }
         MessageDialogs.ShowError((ResourceStrings.ResolveString(548665622)), this);
         return false;
      }

      private static bool AddAction(ActionInfo b) {
         Morph.CSContracts.Actions.ActionBase action = (Morph.CSContracts.Actions.ActionBase)System.Activator.CreateInstance(b.GetItemType());
         action.AutoStatus = ActionRegistry.IsInSpecialGroup(b);
         string fileName = null;
         Morph.CSContracts.Analysis.AnalysisView view = null;
         if (action is Morph.CSContracts.Actions.IActionWithInputFile fileAction) {
            string path;
            path = FilePathTextBox.ShowFileDialog(false, true, Morph.Global.Project.FilePath, (fileAction.DefaultExtension), (fileAction.Filter), System.String.Empty, true, true, System.String.Empty, Morph.Global.MainWindow);
            if (string.IsNullOrEmpty(path)) {
               return false;
            }
            fileAction.InputFileDefinition.FileName.Value = path;
            fileName = System.IO.Path.GetFileName(path);
            view = Morph.Workflow.FileSystemActionHelper.TryInitialize(action, Morph.Global.Project, Morph.Global.Module, Morph.Global.MainWindow);
         }
         bool noFileName;
         bool isEdited;
         noFileName = (string.IsNullOrEmpty(fileName));
         isEdited = !(action is Morph.CSContracts.Actions.ImportFixedWidthTextAction);
         action.IsEdited = isEdited;
         Morph.Workflow.WorkArea.WorkAreaControl workArea;
         workArea = Morph.Global.WorkArea;
         System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase> actions = new System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase>(1) {
            action
         };
         workArea.AddTableToSelectedWorkspace(actions, default(System.Nullable<System.Windows.Point>), fileName, noFileName, isEdited, view);
         return true;
      }

      public static void PopulateActionTypes(ActionTypeListControl b, System.Collections.Generic.List<ActionInfo> d) {
         System.Collections.Generic.List<Morph.AddData.ActionTypeListItem> items;
         items = new System.Collections.Generic.List<Morph.AddData.ActionTypeListItem>();
         foreach (ActionInfo j in d) {
            items.Add(new Morph.AddData.ActionTypeListItem(GetActionTypeName(j), j.Image, j));
         }
         b.SetItemsSource(items);
         return;
      }

      public static string GetActionTypeName(ActionInfo b) {
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportApacheParquetAction)) {
            return (ResourceStrings.ResolveString(548665658));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportDatasetAction)) {
            return (ResourceStrings.ResolveString(548665637));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportDelimitedTextAction)) {
            return (ResourceStrings.ResolveString(548665541));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportExcelAction)) {
            return (ResourceStrings.ResolveString(548665569));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportFixedWidthTextAction)) {
            return (ResourceStrings.ResolveString(548665481));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportJsonAction)) {
            return (ResourceStrings.ResolveString(548665522));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportPlainTextAction)) {
            return (ResourceStrings.ResolveString(548665506));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportQlikViewAction)) {
            return (ResourceStrings.ResolveString(548665420));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportSasAction)) {
            return (ResourceStrings.ResolveString(548665457));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportSpssAction)) {
            return (ResourceStrings.ResolveString(548665442));
         }
         if (b.GetItemType() == typeof(Morph.CSContracts.Actions.ImportXmlAction)) {
            return (ResourceStrings.ResolveString(548665362));
         }
         return System.String.Empty;
      }

      [System.Diagnostics.DebuggerNonUserCode]
      [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
      public void InitializeComponent() {
         if (!(this.__contentLoaded)) {
            this.__contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548665347), System.UriKind.@Relative);
            System.Windows.Application.LoadComponent((object)this, (resourceLocator));
         }
         else {
            return;
         }
      }

      [System.Diagnostics.DebuggerNonUserCode]
      [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
      internal System.Delegate CreateHandlerDelegate(System.Type b, string d) {
         return System.Delegate.CreateDelegate((b), (object)this, (d));
      }

      [System.Diagnostics.DebuggerNonUserCode]
      [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
      [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
      void System.Windows.Markup.IComponentConnector.Connect(int b, object d) {
         if (b == 1) {
            this.ActionTypeListControl = (ActionTypeListControl)d;
            this.ActionTypeListControl.ItemDoubleClick += this.OnActionTypeActivated;
            this.ActionTypeListControl.SelectionChanged += this.OnActionTypeSelected;
         }
         else {
            this.__contentLoaded = true;
         }
         return;
      }

   }
   internal sealed class LookupTextBox : ActionTextBox {
      private string filterText;
      private string dialogTitle = (ResourceStrings.ResolveString(548574396));
      private System.Func<System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, System.Exception>>> itemsLoader;
      private System.Action selectionCallback;
      private string propertyPath = System.String.Empty;

      public LookupTextBox() {
         this.SetActionEnabled(true);
         this.ConfigureSyncAction((ResourceLoader.GetImage((ResourceStrings.ResolveString(548606018)))), (ResourceStrings.ResolveString(548574371)), new System.Func<string, string>(PickValue));
         return;
      }

      public string GetFilterText() {
         return filterText;
      }

      public void SetFilterText(string b) {
         filterText = b;
         return;
      }

      public string GetDialogTitle() {
         return dialogTitle;
      }

      public void SetDialogTitle(string b) {
         dialogTitle = b;
         return;
      }

      public System.Func<System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, System.Exception>>> GetItemsLoader() {
         return itemsLoader;
      }

      public void SetItemsLoader(System.Func<System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, System.Exception>>> b) {
         itemsLoader = b;
         return;
      }

      public System.Action GetSelectionCallback() {
         return selectionCallback;
      }

      public void SetSelectionCallback(System.Action b) {
         selectionCallback = b;
         return;
      }

      public string GetPropertyPath() {
         return propertyPath;
      }

      public void SetPropertyPath(string b) {
         propertyPath = b;
         return;
      }

      public void Configure(System.Func<System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, System.Exception>>> b, System.Action d, string e, string r, string s) {
         SetItemsLoader(b);
         SetSelectionCallback(d);
         SetFilterText(e);
         SetDialogTitle(r);
         SetPropertyPath(s);
         return;
      }

      private string PickValue(string b) {
         if (GetItemsLoader() is not null) {
            object selected;
            selected = this.Text;
            if (ItemPickerWindow.ShowPicker(GetItemsLoader(), GetSelectionCallback(), ref selected, GetPropertyPath(), GetFilterText(), GetDialogTitle(), (System.Windows.Window.GetWindow(this)))) {
               OnValueSelected(new Morph.CSContracts.ObjectEventArgs(selected));
               if (!(string.IsNullOrEmpty(GetPropertyPath()))) {
                  return ((Morph.CSContracts.Util.ReflectionUtil.GetPropertyValue(selected, GetPropertyPath())) as string);
               }
               return (selected.ToString());
            }
         }
         return b;
      }

      public event Morph.CSContracts.ObjectEventHandler ValueSelected;

      protected void OnValueSelected(Morph.CSContracts.ObjectEventArgs b) {
         if (ValueSelected is not null) {
            ValueSelected((this), (b));
         }
         return;
      }

   }
}
