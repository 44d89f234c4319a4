namespace Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Conditions;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;

    internal sealed class ParameterMappingPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.HeaderedItemsControl parametersList;

        internal System.Windows.Controls.TextBlock fileNameText;

        internal ActionButton addButton;

        private bool contentLoaded;

        private TransformationEditorContext contextHost;

        private Morph.CSContracts.Transformations.TransformationBase transformation;

        private Morph.CSContracts.Project project;

        private System.EventHandler changed;

        public ParameterMappingPage()
        {
            InitializeComponent();

            parametersList.ItemContainerGenerator.StatusChanged += delegate(object e, EventArgs v)
            {
                if (parametersList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach (Morph.CSContracts.Transformations.IterationParameter by in parametersList.Items)
                    {
                        Morph.CSContracts.Util.WpfUtil.FindItemControl<Morph.Controls.MissableComboBox>(parametersList, by, "PARAMETER_COMBO_BOX", true).Initialize(GetParameterNames(project, by.ParameterName), by.ParameterName);
                        Morph.CSContracts.Util.WpfUtil.FindItemControl<TypifiedTextEditor>(parametersList, by, "VALUE_PICKER_CTL", true).SetChoices(CellFormatter.GetFieldValues(GetTransformation().FirstInput, by.Value.Value));
                    }
                }
            };

            ((System.Collections.Specialized.INotifyCollectionChanged)parametersList.Items).CollectionChanged += delegate(object e, System.Collections.Specialized.NotifyCollectionChangedEventArgs v)
            {
                if (v.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || v.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    UpdateAddButtonState();
                }
            };
        }

        public TransformationEditorContext GetContextHost() { return contextHost; }

        public void SetContextHost(TransformationEditorContext e) { contextHost = e; }

        public Morph.CSContracts.Transformations.TransformationBase GetTransformation() { return transformation; }

        public void SetTransformation(Morph.CSContracts.Transformations.TransformationBase e) { transformation = e; }

        // Gets the parameter names that can be selected
        public static IEnumerable<string> GetParameterNames(Project e, string v) { return e != null ? e.Parameters.ExceptCalculated().Names : new[] { v }; }

        // Adds a parameter to the list
        private void AddButton_Click(object e, RoutedEventArgs v) { GetParameters().Add(new IterationParameter()); GetContextHost().UpdateState(); RaiseChanged(EventArgs.Empty); }

        // Removes the given parameter from the list
        private void RemoveButton_Click(object e, RoutedEventArgs v)
        {
            var by = (ImageButton)e;
            GetParameters().Remove((IterationParameter)by.Tag);
            GetContextHost().UpdateState(); RaiseChanged(EventArgs.Empty);
        }

        // Updates the parameter note when another parameter is selected
        private void ParameterComboBox_SelectionChanged(object e, SelectionChangedEventArgs v) { ShowParameterNote((MissableComboBox)e); RaiseChanged(EventArgs.Empty); }

        // When the field value is modified on the separate parameter editor
        private void ValuePicker_Changed(object e, EventArgs v)
        {
            RaiseChanged(EventArgs.Empty);
        }

        private Control FindParameterControl(string e)
        {
            var by = GetParameters().First(v => v.ParameterName == e);
            return WpfUtil.FindItemControl<MissableComboBox>(parametersList, by, "PARAMETER_COMBO_BOX", false);
        }

        // Updates the state of the add parameter button
        public void UpdateAddButtonState()
        {
            addButton.IsEnabled = GetTransformation() != null && GetTransformation().IsFirstInputCalculated && project != null && parametersList.Items.Count < project.Parameters.ExceptCalculated().Count;
        }

        // This needs to receive the project object in case it's opened after this control
        // gets constructed so that it can reference the in-memory project for parameter names
        public void SetProject(Morph.CSContracts.Project e)
        {
            project = e;
            fileNameText.Text = "No project file.";

            if (project != null)
                fileNameText.Text = "File: " + project.FileName;
        }

        // Populates the list of parameters from a Project and its parameters
        public void RefreshParameters()
        {
            SetParameters(new Morph.CSContracts.Transformations.IterationParameterCollection());
            HashSet<String> by = null;

            if (GetTransformation().IsFirstInputCalculated)
                by = new HashSet<String>(GetTransformation().FirstInput.Dataset.FieldNames);

            foreach (string v in project.Parameters.ExceptCalculated().Names)
            {
                var @as = string.Empty;

                if (by != null && by.Contains(v))
                    @as = v;

                GetParameters().Add(new Morph.CSContracts.Transformations.IterationParameter(v, @as));
            }

            GetContextHost()?.UpdateState();
            UpdateAddButtonState();
        }

        // Shows the note of the parameter selected in the given combo box
        private void ShowParameterNote(MissableComboBox e)
        {
            var v = (Morph.CSContracts.Transformations.IterationParameter)e.Tag;
            var @as = WpfUtil.FindItemControl<ParameterNoteControl>(parametersList, v, StringTable.Get(-891088914), true);

            @as.Note = string.Empty;

            if (project != null)
            {
                var by = project.Parameters.FindByName(v.ParameterName);

                if (by != null)
                    @as.Note = by.Note;
            }

            WpfUtil.SetVisibility(!string.IsNullOrEmpty(@as.Note), @as);

            GetContextHost()?.UpdateState();
        }

        // Validates the parameter settings
        public bool ValidateParameters()
        {
            foreach (var v in GetParameters())
            {
                if (string.IsNullOrWhiteSpace(v.ParameterName))
                {
                    ItemNavigator.SelectItemControl(parametersList, v, "PARAMETER_COMBO_BOX");
                    DialogService.ShowWarning("Unknown parameter name selected.", null);

                    return false;
                }

                if ((v.Value.Type == Morph.CSContracts.TypifiedTextType.Constant || v.Value.Type == Morph.CSContracts.TypifiedTextType.DatasetField) && string.IsNullOrWhiteSpace(v.Value.Value))
                {
                    ItemNavigator.SelectItemControl(parametersList, v, "VALUE_PICKER_CTL");
                    DialogService.ShowWarning((v.Value.Type == Morph.CSContracts.TypifiedTextType.Constant ? "Constant" : "Field") + " value may not be empty.", null);

                    return false;
                }
            }

            if (!InputValidator.ValidateUniqueNames(GetParameters().ParameterNames, FindParameterControl, StringTable.Get(-891088958), null))
                return false;

            return true;
        }

        // Gets the ItemsSource for the parameters
        public Morph.CSContracts.Transformations.IterationParameterCollection GetParameters() { return (IterationParameterCollection)parametersList.ItemsSource; }

        // Sets the ItemsSource for the parameters
        public void SetParameters(Morph.CSContracts.Transformations.IterationParameterCollection e) { parametersList.ItemsSource = null; parametersList.ItemsSource = e; UpdateAddButtonState(); }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ITERATE_EX_v2;component/ITERATE_EX_v2.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.parametersList = ((System.Windows.Controls.HeaderedItemsControl)(target));
                    return;
                case 2:
                    this.fileNameText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 3:
                    this.addButton = ((ActionButton)(target));
                    return;
            }
            contentLoaded = true;
        }

        public void AddChangedHandler(System.EventHandler e)
        {
            System.EventHandler d, originalValue;
            d = changed;
            do
            {
                originalValue = d;
                System.EventHandler newValue = (System.EventHandler)System.Delegate.Combine(originalValue, e);
                d = System.Threading.Interlocked.CompareExchange(ref changed, newValue, originalValue);
            }
            while (d != originalValue);
        }

        public void RemoveChangedHandler(System.EventHandler e)
        {
            System.EventHandler d, originalValue;
            d = changed;
            do
            {
                originalValue = d;
                System.EventHandler newValue = (System.EventHandler)System.Delegate.Remove(originalValue, e);
                d = System.Threading.Interlocked.CompareExchange(ref changed, newValue, originalValue);
            }
            while (d != originalValue);
        }

        protected void RaiseChanged(EventArgs e)
        {
            changed?.Invoke(this, e);
        }
    }

    internal abstract class PropertyPageBase : System.Windows.Controls.UserControl, System.IDisposable
    {
        private TransformationEditorContext contextHost;
        private Morph.CSContracts.Transformations.TransformationBase transformation;

        protected bool isRefreshing;
        private System.EventHandler changed;

        public PropertyPageBase() { }

        public TransformationEditorContext GetContextHost() { return contextHost; }

        public void SetContextHost(TransformationEditorContext e) { contextHost = e; }

        public Morph.CSContracts.Transformations.TransformationBase GetTransformation() { return transformation; }

        public void SetTransformation(Morph.CSContracts.Transformations.TransformationBase e) { transformation = e; }

        // Subscribes and unsubscribes the event handler of the page from the child fields, then calls the derived type's ShowProperties method
        public void Refresh()
        {
            isRefreshing = true;
            UnsubscribePropertyChangedHandlers();
            ShowPropertiesOverride();
            SubscribePropertyChangedHandlers();
            isRefreshing = false;
        }

        public void NotifyPropertyChanges(ChangeList e) { if (!isRefreshing) GetPropertyChangesOverride(e); }

        // Override in the derived types to show the properties of the transformation
        public virtual void ShowPropertiesOverride() { }

        // Override in the derived type to apply the page state to the transformation
        public virtual void Apply() { }

        // Determines whether the current state of the page is valid
        public virtual bool Validate() { return true; }

        // Determines whether the relative paths on the page are valid
        public virtual bool ValidateRelativePath() { return true; }

        // Collects the property changes of the page
        public virtual void GetPropertyChangesOverride(ChangeList e) { }

        public virtual void Revert() { }

        // Sets input focus to the "preferred" control
        public virtual void SetInitialFocus() { }

        public virtual void PerformInitialActions() { }

        // Unsubscribes from the event
        public virtual void Dispose()
        {
            UnsubscribePropertyChangedHandlers();
        }

        // Whether the page uses data connectors
        public virtual bool UsesDataConnectors { get { return false; } }

        // Whether the page has an area at the bottom to show the transformation extender
        public virtual bool HasExtender { get { return false; } }

        // Allows the page to have showing/hiding code for its extender
        public virtual void ShowExtender(bool e) { }

        // Text to show on the button
        public virtual string ShowExtenderText { get { return "Expand"; } }

        public virtual string HideExtenderText { get { return "Collapse"; } }

        public virtual int ExtenderButtonWidth { get { return 100; } }

        protected virtual void SubscribePropertyChangedHandlers()
        {
            if (Content is System.Windows.Controls.Grid)
            {
                var v = (System.Windows.Controls.Grid)Content;
                SubscribeChildren(v.Children);
            }
            else if (Content is System.Windows.Controls.StackPanel)
            {
                var v = (System.Windows.Controls.StackPanel)Content;
                SubscribeChildren(v.Children);
            }
        }

        protected virtual void UnsubscribePropertyChangedHandlers()
        {
            if (Content is System.Windows.Controls.Grid)
            {
                var v = (System.Windows.Controls.Grid)Content;
                UnsubscribeChildren(v.Children);
            }
            else if (Content is System.Windows.Controls.StackPanel)
            {
                var v = (System.Windows.Controls.StackPanel)Content;
                UnsubscribeChildren(v.Children);
            }
        }

        // Hooks up the event handler that notifies the transformation editor that a property has
        // been modified that may require its state to be updated
        protected void SubscribeChildren(System.Collections.IEnumerable e) { CellFormatter.SubscribeChanges(e, RaiseChanged, new string[0]); }

        // Unhooks the event handler
        protected void UnsubscribeChildren(System.Collections.IEnumerable e) { CellFormatter.UnsubscribeChanges(e, RaiseChanged, new string[0]); }

        public string GetDisplayName() { return Morph.CSContracts.Util.ContractsUtil.GetDisplayName(GetTransformation().GetType()); }

        // Helper to return the current project from the transformation editor object
        public Morph.CSContracts.Project GetProject() { return GetContextHost().GetProject(); }

        // Gets the values of a field of the first input of the transformation
        protected IEnumerable<string> GetFirstInputValues(string e) { return CellFormatter.GetFieldValues(GetTransformation().FirstInput, e); }

        protected void ShowItemError(ItemsControl e, object v, string @as)
        {
            ItemNavigator.SelectItemControl(e, v, @as);
        }

        protected void ShowItemErrorAt(ItemsControl e, int v, string @as)
        {
            ItemNavigator.SelectItemControlAt(e, v, @as);
        }

        public void AddChangedHandler(System.EventHandler e)
        {
            System.EventHandler d, originalValue;
            d = changed;
            do
            {
                originalValue = d;
                System.EventHandler newValue = (System.EventHandler)System.Delegate.Combine(originalValue, e);
                d = System.Threading.Interlocked.CompareExchange(ref changed, newValue, originalValue);
            }
            while (d != originalValue);
        }

        public void RemoveChangedHandler(System.EventHandler e)
        {
            System.EventHandler d, originalValue;
            d = changed;
            do
            {
                originalValue = d;
                System.EventHandler newValue = (System.EventHandler)System.Delegate.Remove(originalValue, e);
                d = System.Threading.Interlocked.CompareExchange(ref changed, newValue, originalValue);
            }
            while (d != originalValue);
        }

        protected virtual void RaiseChanged(EventArgs e)
        {
            changed?.Invoke(this, e);
        }
    }

    internal sealed class ConditionGroupDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.RowDefinition groupRow;

        internal RadioGroup groupSelector;

        internal System.Windows.Controls.Border groupBorder;

        internal RadioGroup groupList;

        internal System.Windows.Controls.Button secondaryButton;

        internal System.Windows.Controls.Button okButton;

        private bool contentLoaded;

        private Morph.CSContracts.Conditions.ConditionTree conditionTree;

        private Morph.CSContracts.Conditions.ConditionGroup selectedGroup;

        private ConditionGroupType groupType;

        private List<ConditionGroup> groups;

        public ConditionGroupDialog(Morph.CSContracts.Conditions.ConditionTree e, ConditionGroup v)
        {
            SetConditionTree(e);
            SetSelectedGroup(v);
            InitializeComponent();
            Loaded += Dialog_Loaded;
        }

        public Morph.CSContracts.Conditions.ConditionTree GetConditionTree() { return conditionTree; }

        public void SetConditionTree(Morph.CSContracts.Conditions.ConditionTree e) { conditionTree = e; }

        public ConditionGroup GetSelectedGroup() { return selectedGroup; }

        public void SetSelectedGroup(ConditionGroup e) { selectedGroup = e; }

        public ConditionGroupType GetGroupType() { return groupType; }

        public void SetGroupType(Morph.CSContracts.Conditions.ConditionGroupType e) { groupType = e; }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            try
            {
                FillGroups();

                // Without groups to choose from, use a fixed size the user can't change
                if (CollectionUtil.IsListNullOrEmpty(groups))
                {
                    ResizeMode = ResizeMode.NoResize;
                    Height = 155;
                    MinHeight = Height;
                }
                else
                {
                    // Allow the user to resize it
                    SizeToContent = SizeToContent.Manual;
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                }
            }
            catch (Exception by)
            {
                ShowError(by, null);
            }
        }

        private void Dialog_Loaded(object e, System.EventArgs v)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            UpdateGroupListState();
        }

        // Fills the group choices
        private void FillGroups()
        {
            groups = GetConditionTree().GetAllGroups();

            // Never show itself as an option to change to
            if (GetSelectedGroup() != null)
                groups = groups.Except(new[] { GetSelectedGroup() }).ToList();

            WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(groups), groupBorder);

            if (!CollectionUtil.IsListNullOrEmpty(groups))
            {
                groupSelector.ItemsText = "True";
                groupList.SetItems(groups.Select(e => e.DisplayName).ToArray());
            }
            else
            {
                groupRow.Height = new GridLength(0);
                groupSelector.ItemsText = "False";
                WpfUtil.SetVisibility(false, groupBorder);
            }
        }

        // Enables and disables the group list based on the selected group type
        private void GroupSelector_SelectionChanged(object e, ConnectorErrorEventArgs v)
        {
            UpdateGroupListState();
        }

        // Updates the state of the group list
        private void UpdateGroupListState()
        {
            groupList.IsEnabled = groupSelector.SelectedIndex == groupSelector.GetItemTexts().Length - 1;
        }

        // Applies the state of the controls to the settings on the current group
        private void ApplySelection()
        {
            if (groupSelector.SelectedIndex == groupSelector.GetItemTexts().Length - 1 && !CollectionUtil.IsListNullOrEmpty(groups))
            {
                SetSelectedGroup(groups[groupList.SelectedIndex]);
            }
            else
            {
                SetSelectedGroup(null);
                SetGroupType(groupSelector.SelectedIndex == 0 ? Morph.CSContracts.Conditions.ConditionGroupType.And : Morph.CSContracts.Conditions.ConditionGroupType.Or);
            }

            DialogResult = true;
        }

        public static bool ShowGroupDialog(ConditionTree e, ref ConditionGroup v, out Morph.CSContracts.Conditions.ConditionGroupType @as, Window by)
        {
            var @do = new ConditionGroupDialog(e, v) { Owner = by };
            @as = Morph.CSContracts.Conditions.ConditionGroupType.And;
            var @in = @do.ShowDialog().Value;

            if (@in)
            {
                v = @do.GetSelectedGroup();
                @as = @do.GetGroupType();
            }

            return @in;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/TRANSFORMATIONS;component/transformations/iterate/iterate_ex.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.groupRow = ((System.Windows.Controls.RowDefinition)(target));
                    return;
                case 2:
                    this.groupSelector = ((RadioGroup)(target));
                    return;
                case 3:
                    this.groupBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 4:
                    this.groupList = ((RadioGroup)(target));
                    return;
                case 5:
                    this.secondaryButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 6:
                    this.okButton = ((System.Windows.Controls.Button)(target));
                    this.okButton.Click += new System.Windows.RoutedEventHandler(delegate(object by, System.Windows.RoutedEventArgs @do)
                    {
                        try
                        {
                            ApplySelection();
                        }
                        catch (Exception @as)
                        {
                            ShowError(@as, null);
                        }
                    });
                    return;
            }
            contentLoaded = true;
        }
    }
}
