using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace App.Controls
{
    internal sealed class ParameterListControl : UserControl, IComponentConnector
    {

        private Project project;
        internal TextBlock hintText;
        internal Morph.Controls.ImageButton sortButton;
        internal ItemsControl itemsList;
        internal IconTextControl addButton;
        private bool contentLoaded;

        public ParameterListControl()
        {
            InitializeComponent();

            this.itemsList.ItemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerGeneratorStatusChanged);
            ((INotifyCollectionChanged)this.itemsList.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnItemsCollectionChanged);
        }

        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (this.itemsList.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;
            this.UpdateItemEditors();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!HelperUtil.IsOneOf(e.Action, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
                return;
            this.UpdateButtonStates();
        }

        private void OnItemRemoveRequested(object sender, ObjectEventArgs<NameValueSetting> e) => this.GetItems().Remove(e.Object);

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            NameValueSetting p = new NameValueSetting();
            ParameterBase byName = this.GetWriteableParameters().FindByName(p.Name);
            if (byName != null)
                p.Value = byName.Value;
            this.GetItems().Add(p);
            WpfUtil.ScrollToItem(this.itemsList, p);
        }

        private void OnSortButtonClick(object sender, RoutedEventArgs e) => SelectionDialog<NameValueSetting>.ShowSelector(this.GetItems(), ResourceStrings.aau(-1182743528), null, ResourceStrings.aau(-1182743602), new Func<NameValueSetting, ImageSource>(this.GetParameterImage), new Func<NameValueSetting, string>(this.GetParameterDescription), Window.GetWindow((DependencyObject)this));

        private ImageSource GetParameterImage(NameValueSetting p)
        {
            if (this.project != null)
            {
                ParameterBase byName = this.GetWriteableParameters().FindByName(p.Name);
                return byName == null ? IconLoader.Load(ResourceStrings.aau(-1182738598)) : Morph.Parameters.ParameterComboBoxItem.GetParameterImage(byName);
            }
            return null;
        }

        private string GetParameterDescription(NameValueSetting p)
        {
            if (this.project != null && !CollectionUtil.IsListNullOrEmpty((IList)this.GetItems()))
            {
                ParameterBase byName = this.GetWriteableParameters().FindByName(p.Name);
                return byName == null ? ResourceStrings.aau(-1182738520) : byName.Description;
            }
            return null;
        }

        public JobParameterList GetItems() => (JobParameterList)this.itemsList.ItemsSource;

        public void SetItems(JobParameterList value)
        {
            this.itemsList.ItemsSource = null;
            this.itemsList.ItemsSource = value;
            this.UpdateButtonStates();
        }

        private void UpdateItemEditors()
        {
            if (this.itemsList.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;
            for (int index = 0; index <= this.itemsList.Items.Count - 1; ++index)
            {
                NameValueSetting dataContext = (NameValueSetting)this.itemsList.Items[index];
                JobParameterEditor itemControl = WpfUtil.FindItemControl<JobParameterEditor>(this.itemsList, index, ResourceStrings.aau(-1182732013));
                if (itemControl != null)
                {
                    itemControl.SetProject(this.project);
                    itemControl.SetBottomBorderVisible(dataContext == this.itemsList.Items[this.itemsList.Items.Count - 1]);
                }
            }
        }

        private void UpdateButtonStates()
        {
            this.addButton.IsEnabled = this.GetItems() != null && this.project != null && this.GetItems().Count < this.GetWriteableParameters().Count;
            this.sortButton.IsEnabled = this.GetItems() != null && this.GetItems().Count > 1;
        }

        private Control FindEditorByName(string id)
        {
            NameValueSetting item = this.GetItems().First<NameValueSetting>(p => p.Name == id);
            return (Control)WpfUtil.FindItemControl<JobParameterEditor>(this.itemsList, (object)item, ResourceStrings.aau(-1182732013), false);
        }

        private ParameterCollection GetWriteableParameters() => this.project == null ? new ParameterCollection() : this.project.StartModule.Parameters.OnlyWriteable();

        public void SetProject(Project value)
        {
            if (this.project == value)
                return;
            this.project = value;
            this.GetItems()?.Clear();
            this.UpdateItemEditors();
            this.UpdateButtonStates();
        }

        public bool ValidateItems(Action focus)
        {
            if (this.itemsList.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return true;
            foreach (NameValueSetting item in this.GetItems())
            {
                if (!WpfUtil.FindItemControl<JobParameterEditor>(this.itemsList, (object)item, ResourceStrings.aau(-1182732013)).ValidateInput(focus))
                    return false;
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    if (focus != null)
                        focus();
                    Morph.Util.ControlsUtil.FocusItemControl(this.itemsList, (object)item, ResourceStrings.aau(-1182732013));
                    MessageDialogs.ShowError(this.Localize(ResourceStrings.aau(-1182731932)), (DependencyObject)this);
                    return false;
                }
            }
            return DuplicateNameValidator.ValidateNames(this.GetItems().Select<NameValueSetting, string>(item => item.Name), new Func<string, Control>(this.FindEditorByName), ResourceStrings.aau(-1182731955), ResourceStrings.aau(-1182743577), focus);
        }

        private string Localize(string aStr) => Localizer.Localize(this, aStr);

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
                return;
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.aau(-1182731869), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler) => Delegate.CreateDelegate(delegateType, this, handler);
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.hintText = (TextBlock)target;
                    break;
                case 2:
                    this.sortButton = (Morph.Controls.ImageButton)target;
                    this.sortButton.Click += new RoutedEventHandler(this.OnSortButtonClick);
                    break;
                case 3:
                    this.itemsList = (ItemsControl)target;
                    break;
                case 4:
                    this.addButton = (IconTextControl)target;
                    this.addButton.Click += new RoutedEventHandler(this.OnAddButtonClick);
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
