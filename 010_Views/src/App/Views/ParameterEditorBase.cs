#pragma warning disable 1591
namespace App.Views
{
    internal abstract class ParameterEditorBase : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private ActionEditor actionEditor;
        private Morph.CSContracts.Actions.ActionBase action;
        private Morph.CSContracts.Project project;
        private Morph.CSContracts.Module module;
        protected Morph.CSContracts.Parameters.ParameterCollection Parameters;
        private bool showValues;
        private bool showFirstInput;
        private System.EventHandler changed;
        internal System.Windows.Controls.TextBlock HintText;
        internal System.Windows.Controls.HeaderedItemsControl ParameterList;
        internal LabelTextBox TitleText;
        internal Morph.Controls.ImageButton RemoveButton;
        internal ImageTextItem AddButton;
        private bool contentLoaded = false;
        protected abstract Morph.CSContracts.Actions.CallParameterBase AddNewParameter();
        protected abstract void RemoveParameter(Morph.CSContracts.Actions.CallParameterBase parameter);
        protected abstract bool CanAddParameter();
        protected abstract void RefreshState();
        protected abstract string GetEmptyNameMessage();
        protected System.Collections.Generic.List<System.Tuple<Morph.CSContracts.Parameters.ParameterBase, Morph.CSContracts.TypifiedText>> ParameterValues = new System.Collections.Generic.List<System.Tuple<Morph.CSContracts.Parameters.ParameterBase, Morph.CSContracts.TypifiedText>>();
        public ParameterEditorBase()
        {
            InitializeComponent();
            ShowValues = false;
            ParameterList.ItemContainerGenerator.StatusChanged += delegate(object sender, System.EventArgs args)
            {
                if (ParameterList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach (Morph.CSContracts.Actions.CallParameterBase parameter in (System.Collections.IEnumerable)ParameterList.Items)
                    {
                        Morph.CSContracts.Util.WpfUtil.FindItemControl<ColumnMappingItem>((System.Windows.Controls.ItemsControl)ParameterList, (object)parameter, StringLookup.Get(- 1811197758), true).SetItems(GetParameterNames(Parameters, parameter.ParameterName), parameter.ParameterName, false);
                        BucketSelector selector = Morph.CSContracts.Util.WpfUtil.FindItemControl<BucketSelector>((System.Windows.Controls.ItemsControl)ParameterList, (object)parameter, StringLookup.Get(- 1811197719), true);
                        selector.SetContext(GetActionEditor().GetContext());
                        if (showValues)
                        {
                            selector.ShowPreview(ActionValueFormatter.Format(Action.FirstInput, parameter.Value.Value));
                        }
                        else
                        {
                            selector.HidePreview();
                        }
                        if (showFirstInput)
                        {
                            selector.ShowFirstInput(Action.FirstInput);
                        }
                        else
                        {
                            selector.HideFirstInput();
                        }
                    }
                }
            };
            ((System.Collections.Specialized.INotifyCollectionChanged)ParameterList.Items).CollectionChanged += delegate(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    UpdateButtons();
                }
            };
        }
        public ActionEditor GetActionEditor()
        {
            return actionEditor;
        }
        public void SetActionEditor(ActionEditor editor)
        {
            actionEditor = editor;
        }
        public Morph.CSContracts.Actions.ActionBase Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }
        public Morph.CSContracts.Project GetProject()
        {
            return project;
        }
        private void SetProject(Morph.CSContracts.Project value)
        {
            project = value;
        }
        public Morph.CSContracts.Module GetModule()
        {
            return module;
        }
        private void SetModule(Morph.CSContracts.Module value)
        {
            module = value;
        }
        private void OnFillClick(object sender, System.Windows.RoutedEventArgs args)
        {
            if (CanAddParameter())
            {
                OnChanged(System.EventArgs.Empty);
            }
        }
        private void OnAddClick(object sender, System.Windows.RoutedEventArgs args)
        {
            AddNewParameter();
            GetActionEditor().UpdateSize();
            OnChanged(System.EventArgs.Empty);
        }
        private void OnRemoveClick(object sender, System.Windows.RoutedEventArgs args)
        {
            Morph.Controls.ImageButton button = (Morph.Controls.ImageButton)sender;
            RemoveParameter((Morph.CSContracts.Actions.CallParameterBase)button.Tag);
            GetActionEditor().UpdateSize();
            OnChanged(System.EventArgs.Empty);
        }
        private void OnParameterNameChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            ColumnMappingItem item = (ColumnMappingItem)sender;
            Morph.CSContracts.Actions.CallParameterBase parameter = (Morph.CSContracts.Actions.CallParameterBase)item.Tag;
            BucketSelector selector = Morph.CSContracts.Util.WpfUtil.FindItemControl<BucketSelector>((System.Windows.Controls.ItemsControl)ParameterList, (object)parameter, StringLookup.Get(- 1811197719), true);
            if ((object)selector != null)
            {
                selector.ParameterName = item.SelectedValue;
                if ((object)Parameters != null)
                {
                    Morph.CSContracts.Parameters.ParameterBase definition = Parameters.FindByName(item.SelectedValue);
                    if ((object)definition != null)
                    {
                        selector.SetValueTypes(BucketSelector.GetValueTypes(definition));
                    }
                }
            }
            UpdateNote(item);
            OnChanged(System.EventArgs.Empty);
        }
        private void OnValueChanged(object sender, System.EventArgs args)
        {
            OnChanged(System.EventArgs.Empty);
        }
        private static System.Collections.Generic.IEnumerable<string> GetParameterNames(Morph.CSContracts.Parameters.ParameterCollection parameters, string currentName)
        {
            if ((object)parameters != null)
            {
                return parameters.ExceptCalculated().Names;
            }
            return new string[] {currentName};
        }
        public void UpdateButtons()
        {
            bool canAdd = (object)Parameters != null && ParameterList.Items.Count < Parameters.ExceptCalculated().Count;
            if (canAdd)
            {
                if (showValues || showFirstInput)
                {
                    canAdd = (object)Action != null && Action.IsFirstInputCalculated;
                }
            }
            AddButton.IsEnabled = canAdd;
            RemoveButton.IsEnabled = ParameterList.Items.Count > 1;
        }
        public void LoadProject(Morph.CSContracts.Project value)
        {
            SetProject(value);
            TitleText.Text = Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(-1811197928));
            if ((object)GetProject() != null)
            {
                TitleText.Text = string.Format(Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(-1811197944)), GetProject().FileName);
            }
            Parameters = GetProject()?.StartModule.Parameters;
            Morph.CSContracts.Util.WpfUtil.RefreshItemsControl((System.Windows.Controls.ItemsControl)ParameterList);
            UpdateButtons();
        }
        public void LoadModule(Morph.CSContracts.Module value)
        {
            SetModule(value);
            TitleText.Text = Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(-1811197928));
            if ((object)GetModule() != null)
            {
                TitleText.Text = string.Format(Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(-1811197944)), GetModule().Name);
            }
            Parameters = GetModule()?.Parameters;
            Morph.CSContracts.Util.WpfUtil.RefreshItemsControl((System.Windows.Controls.ItemsControl)ParameterList);
            UpdateButtons();
        }
        private void StoreParameterValues()
        {
            ParameterValues = new System.Collections.Generic.List<System.Tuple<Morph.CSContracts.Parameters.ParameterBase, Morph.CSContracts.TypifiedText>>();
            if ((object)Parameters != null && GetParameterItems() != null)
            {
                foreach (Morph.CSContracts.Parameters.ParameterBase definition in Parameters)
                {
                    ParameterEditorBase.ParameterMatch match = new ParameterEditorBase.ParameterMatch();
                    match.Parameter = definition;
                    Morph.CSContracts.Actions.CallParameterBase item = System.Linq.Enumerable.SingleOrDefault<Morph.CSContracts.Actions.CallParameterBase>(GetParameterItems(), new System.Func<Morph.CSContracts.Actions.CallParameterBase, bool>(match.MatchesParameterName));
                    if ((object)item != null)
                    {
                        ParameterValues.Add(new System.Tuple<Morph.CSContracts.Parameters.ParameterBase, Morph.CSContracts.TypifiedText>(match.Parameter, item.Value));
                    }
                }
            }
        }
        private void UpdateNote(ColumnMappingItem item)
        {
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)Parameters))
            {
                Morph.CSContracts.Actions.CallParameterBase parameter = (Morph.CSContracts.Actions.CallParameterBase)item.Tag;
                DocumentationNote note = Morph.CSContracts.Util.WpfUtil.FindItemControl<DocumentationNote>((System.Windows.Controls.ItemsControl)ParameterList, (object)parameter, StringLookup.Get(- 1811197897), true);
                note.Note = string.Empty;
                Morph.CSContracts.Parameters.ParameterBase definition = Parameters.FindByName(parameter.ParameterName);
                if ((object)definition != null)
                {
                    note.Note = definition.Note;
                }
                Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(note.Note), new System.Windows.UIElement[] {note});
                GetActionEditor()?.UpdateSize();
            }
        }
        public bool Validate()
        {
            foreach (Morph.CSContracts.Actions.CallParameterBase parameter in GetParameterItems())
            {
                if (string.IsNullOrWhiteSpace(parameter.ParameterName))
                {
                    ItemHighlighter.Highlight((System.Windows.Controls.ItemsControl)ParameterList, (object)parameter, StringLookup.Get(- 1811197758));
                    ErrorReporter.ShowError(Morph.CSContracts.Localization.Localizer.Localize(GetEmptyNameMessage()), (System.Windows.DependencyObject)this);
                    return false;
                }
                if (Morph.CSContracts.Util.HelperUtil.IsOneOf(parameter.Value.Type, Morph.CSContracts.TypifiedTextType.Text, Morph.CSContracts.TypifiedTextType.Parameter) && string.IsNullOrWhiteSpace(parameter.Value.Value))
                {
                    ItemHighlighter.Highlight((System.Windows.Controls.ItemsControl)ParameterList, (object)parameter, StringLookup.Get(- 1811197719));
                    ErrorReporter.ShowError(Morph.CSContracts.Util.HelperUtil.IsOneOf(parameter.Value.Type, Morph.CSContracts.TypifiedTextType.Text, Morph.CSContracts.TypifiedTextType.Expression) ? Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(- 1811197539)) : Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(- 1811197915)), (System.Windows.DependencyObject)this);
                    return false;
                }
            }
            if (!ValidationHelper.CheckUniqueNames(System.Linq.Enumerable.Select<Morph.CSContracts.Actions.CallParameterBase, string>(GetParameterItems(), new System.Func<Morph.CSContracts.Actions.CallParameterBase, string>((Morph.CSContracts.Actions.CallParameterBase item) => {
                return item.ParameterName;
            })), new System.Func<string, System.Windows.Controls.Control>((string name) => {
                ParameterEditorBase.ParameterNameMatch match = new ParameterEditorBase.ParameterNameMatch();
                match.TargetName = name;
                Morph.CSContracts.Actions.CallParameterBase found = System.Linq.Enumerable.FirstOrDefault<Morph.CSContracts.Actions.CallParameterBase>(GetParameterItems(), new System.Func<Morph.CSContracts.Actions.CallParameterBase, bool>(match.MatchesTargetName));
                if ((object)found != null)
                {
                    return Morph.CSContracts.Util.WpfUtil.FindItemControl<ColumnMappingItem>((System.Windows.Controls.ItemsControl)ParameterList, (object)found, StringLookup.Get(- 1811197758), false);
                }
                return null;
            }), Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(- 1811197478)), Morph.CSContracts.Localization.Localizer.Localize(StringLookup.Get(- 1811197467)), null))
            {
                return false;
            }
            return true;
        }
        public System.Collections.Generic.IEnumerable<Morph.CSContracts.Actions.CallParameterBase> GetParameterItems()
        {
            return (System.Collections.Generic.IEnumerable<Morph.CSContracts.Actions.CallParameterBase>)ParameterList.ItemsSource;
        }
        public void SetParameterItems(System.Collections.Generic.IEnumerable<Morph.CSContracts.Actions.CallParameterBase> items)
        {
            ParameterList.ItemsSource = (System.Collections.IEnumerable)null;
            ParameterList.ItemsSource = (System.Collections.IEnumerable)items;
            StoreParameterValues();
            UpdateButtons();
        }
        public bool ShowValues
        {
            get
            {
                return showValues;
            }
            set
            {
                showValues = value;
                RefreshState();
            }
        }
        public bool ShowFirstInput
        {
            get
            {
                return showFirstInput;
            }
            set
            {
                showFirstInput = value;
                RefreshState();
            }
        }
        public void AddChanged(System.EventHandler handler)
        {
            System.EventHandler current = changed;
            System.EventHandler previous;
            do
            {
                previous = current;
                System.EventHandler combined = (System.EventHandler)System.Delegate.Combine((System.Delegate)previous, (System.Delegate)handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref changed, combined, previous);
            }
            while ((object)current != (object)previous);
        }
        public void RemoveChanged(System.EventHandler handler)
        {
            System.EventHandler current = changed;
            System.EventHandler previous;
            do
            {
                previous = current;
                System.EventHandler remaining = (System.EventHandler)System.Delegate.Remove((System.Delegate)previous, (System.Delegate)handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref changed, remaining, previous);
            }
            while ((object)current != (object)previous);
        }
        protected virtual void OnChanged(System.EventArgs args)
        {
            changed?.Invoke((object)this, args);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.Get(- 1811197678), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                HintText = (System.Windows.Controls.TextBlock)target;
                return;
            case 2:
                ParameterList = (System.Windows.Controls.HeaderedItemsControl)target;
                return;
            case 3:
                TitleText = (LabelTextBox)target;
                return;
            case 4:
                RemoveButton = (Morph.Controls.ImageButton)target;
                return;
            case 5:
                AddButton = (ImageTextItem)target;
                return;
            default:
                contentLoaded = true;
                return;
            }
        }
        private sealed class ParameterNameMatch 
        {
            public string TargetName;
            public ParameterNameMatch()
            {
            }
            internal bool MatchesTargetName(Morph.CSContracts.Actions.CallParameterBase item)
            {
                return item.ParameterName == TargetName;
            }
        }
        private sealed class ParameterMatch 
        {
            public Morph.CSContracts.Parameters.ParameterBase Parameter;
            public ParameterMatch()
            {
            }
            internal bool MatchesParameterName(Morph.CSContracts.Actions.CallParameterBase item)
            {
                return item.ParameterName == Parameter.Name;
            }
        }
    }
}
#pragma warning restore 1591
