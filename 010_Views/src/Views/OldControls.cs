using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ServiceNow;
using Morph.FSContracts;
using static Morph.Global;
using Morph.Wpf.Common.Utils;

#pragma warning disable 1591
namespace Views
{
	internal sealed class FixedListParameterEditor : ParameterEditor3, IComponentConnector
	{
		internal EnumComboBox ValueSelector;
		private bool _contentLoaded;

		public FixedListParameterEditor()
		{
			InitializeComponent();
		}

		public FixedListParameter GetParameter()
		{
			return base.GetParameter() as FixedListParameter;
		}

		public override void ShowProperties()
		{
			SetSelectedValue(GetParameter().NumericValuesTreatmentOption);
		}

		public override void Apply()
		{
			GetParameter().NumericValuesTreatmentOption = GetSelectedValue();
		}

		public override bool HasChanges(ParameterBase parameter)
		{
			FixedListParameter fixedList = parameter as FixedListParameter;
			return fixedList != null && GetSelectedValue() != fixedList.NumericValuesTreatmentOption;
		}

		public NumericValuesTreatmentOption GetSelectedValue()
		{
			return ValueSelector.SelectedEnumValue<NumericValuesTreatmentOption>();
		}

		public void SetSelectedValue(NumericValuesTreatmentOption value)
		{
			ValueSelector.Initialize(value, new NumericValuesTreatmentOption[] { NumericValuesTreatmentOption.Align });
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548534953), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		internal Delegate CreateEventDelegate(Type type, string handler)
		{
			return Delegate.CreateDelegate(type, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				ValueSelector = (EnumComboBox)target;
				return;
			}
			_contentLoaded = true;
		}

	}
	internal sealed class ServiceNowColumnMappingEditor : UserControl, IComponentConnector, IStyleConnector
    {
        private MetaDataset dataset;

        private ServiceNowDriver driver;

        private TypifiedText tableNameSource;

        private ObservableCollection<ColumnMappingRow> rows;

        private CancellationTokenSource loadCancellation;

        private ServiceNowDriver loadingDriver;

        private string loadingTableName;

        private bool displayOnly;

        private bool isSyncing;

        private EventHandler changed;

        internal PrevalidationLabel ParameterControl;

        internal Border FieldsChooserBorder;

        private HeaderedItemsControl MorphColumns;

        internal DockPanel DataPanel;

        internal IconLabel RemoveButtonBar;

        internal CheckableListBox ColumnSelectionList;

        private bool _contentLoaded;

        private IReadOnlyDictionary<string, string> fieldDisplayNames = new Dictionary<string, string>();

        public ServiceNowColumnMappingEditor()
        {
            InitializeComponent();
            base.Loaded += delegate
            {
                LoadTableStructure();
            };
            base.Unloaded += OnUnloaded;
            ((ItemsControl) MorphColumns).ItemContainerGenerator.StatusChanged +=
                OnGeneratorStatusChanged;
        }

        public void LoadMappings(NamePairCollection mappings, MetaDataset metaDataset)
        {
            dataset = metaDataset;
            rows = new ObservableCollection<ColumnMappingRow>();
            if (MetaDataset.IsCalculated(metaDataset))
            {
                int index;
                List<string> fieldNames = metaDataset.Dataset.FieldNames.ToList();
                NamePair pair;
                for (index = 0; index < fieldNames.Count; index++)
                {
                    string fieldName = fieldNames[index];
                    pair = mappings.SingleOrDefault(by => by.Name1 == fieldName);
                    if (pair != null)
                    {
                        rows.Add(new ColumnMappingRow(pair.Name1, pair.Name2, true, false, index));
                    }
                    else
                    {
                        rows.Add(new ColumnMappingRow(fieldName, string.Empty, false, false, index));
                    }
                }

                var fieldSet = new HashSet<string>(fieldNames);
                foreach (NamePair mapping in mappings)
                {
                    if (!fieldSet.Contains(mapping.Name1))
                    {
                        rows.Add(new ColumnMappingRow(mapping.Name1, mapping.Name2, true, true, -1));
                    }
                }

                MorphColumns.ItemsSource = rows;
                SyncCheckBoxes();
                SetDisplayOnly(false);
            }
            else
            {
                foreach (NamePair mapping in mappings)
                {
                    rows.Add(new ColumnMappingRow(mapping.Name1, mapping.Name2, true, false, -1));
                }

                ColumnSelectionList.ItemsSource = rows;
                UpdateRemoveButtonState();
                SetDisplayOnly(true);
            }

            WpfUtil.SetVisibility(displayOnly, ParameterControl);
            ApplyDisplayNames();
        }

        public void SetDriver(ServiceNowDriver serviceNowDriver)
        {
            driver = serviceNowDriver;
            LoadTableStructure();
        }

        public void SetTableNameSource(TypifiedText tableName)
        {
            tableNameSource = tableName;
            LoadTableStructure();
        }

        public void SetDataset(MetaDataset metaDataset)
        {
            dataset = metaDataset;
            LoadTableStructure();
        }

        public void CancelPendingLoad()
        {
            loadCancellation?.Cancel();
            loadingDriver = null;
            loadingTableName = null;
        }

        private void ApplyDisplayNames()
        {
            if (rows == null)
            {
                return;
            }

            foreach (ColumnMappingRow row in rows)
            {
                row.SetDisplayNames(fieldDisplayNames);
            }

            ((CollectionView) ((ItemsControl) ColumnSelectionList).Items).Refresh();
            SyncCheckBoxes();
        }

        private async void LoadTableStructure()
        {
            ServiceNowDriver currentDriver = driver;
            CancellationTokenSource cancellation = null;
            try
            {
                string tableName = IsLoaded && currentDriver != null && tableNameSource != null && tableNameSource.HasValue
                    ? tableNameSource.GetTextValue(Module.Parameters, dataset, false)
                    : null;
                if (!string.IsNullOrEmpty(tableName) && loadCancellation != null && !loadCancellation.IsCancellationRequested &&
                    currentDriver == loadingDriver && string.Equals(tableName, loadingTableName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                CancelPendingLoad();
                fieldDisplayNames = new Dictionary<string, string>();
                ApplyDisplayNames();
                if (string.IsNullOrEmpty(tableName))
                {
                    return;
                }

                cancellation = new CancellationTokenSource();
                loadCancellation = cancellation;
                loadingDriver = currentDriver;
                loadingTableName = tableName;
                ServiceNowTableDescriptor descriptor = await currentDriver.DescribeTable(tableName, cancellation.Token);
                if (cancellation.IsCancellationRequested || cancellation != loadCancellation || currentDriver != driver)
                {
                    return;
                }

                fieldDisplayNames = descriptor.GetFieldDisplayNames(false);
                ApplyDisplayNames();
            }
            catch (OperationCanceledException)
            {
                cancellation?.Cancel();
            }
            catch (Exception ex)
            {
                if (cancellation == null ||
                    !cancellation.IsCancellationRequested && cancellation == loadCancellation && currentDriver == driver)
                {
                    CancelPendingLoad();
                    fieldDisplayNames = new Dictionary<string, string>();
                    ApplyDisplayNames();
                    Loggers.Ui.Error(ex, "Could not load the structure of the Service-Now table");
                }
            }
        }

        private void SyncCheckBoxes()
        {
            if (((ItemsControl) MorphColumns).ItemsSource == null)
            {
                return;
            }

            if (displayOnly)
            {
                return;
            }

            VirtualizingStackPanel panel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(MorphColumns);
            if (panel == null)
            {
                return;
            }

            isSyncing = true;
            try
            {
                foreach (UIElement child in panel.Children)
                {
                    ContentPresenter presenter = (ContentPresenter) child;
                    CheckBox checkBox = WpfUtil.FindFirstVisualChild<CheckBox>(presenter);
                    ColumnSelectionItem item = checkBox?.Tag as ColumnSelectionItem;
                    if (item != null)
                    {
                        checkBox.IsChecked = item.IsSelected;
                        ServiceNowParameterControl columnCombo = WpfUtil.FindFirstVisualChild<ServiceNowParameterControl>(presenter);
                        columnCombo?.PopulateAllColumnsCombo(fieldDisplayNames, item.DbColumnName);
                    }
                }
            }
            finally
            {
                isSyncing = false;
            }
        }

        private void dje_z28236BM4JWPYFD6C54U6D_ejd(object sender, SelectionChangedEventArgs e)
        {
            UpdateRemoveButtonState();
        }

        private void dje_zGMUHHJET4QUWPQQ_ejd(object sender, RoutedEventArgs e)
        {
            if (rows == null)
            {
                return;
            }

            int selectedIndex = ((Selector) ColumnSelectionList).SelectedIndex;
            List<ColumnMappingRow> selectedRows = ColumnSelectionList.SelectedItems.Cast<ColumnMappingRow>().ToList();
            for (int i = selectedRows.Count - 1; i >= 0; i--)
            {
                rows.Remove(selectedRows[i]);
            }

            ((Selector) ColumnSelectionList).SelectedIndex = selectedIndex <= ((CollectionView) ((ItemsControl) ColumnSelectionList).Items).Count - 1 ? selectedIndex : ((CollectionView) ((ItemsControl) ColumnSelectionList).Items).Count - 1;
            RaiseChanged(EventArgs.Empty);
        }

        private void UpdateRemoveButtonState()
        {
            RemoveButtonBar.IsEnabled = ColumnSelectionList.SelectedItems.Count > 0;
        }

        public bool GetDisplayOnly()
        {
            return displayOnly;
        }

        public void SetDisplayOnly(bool value)
        {
            displayOnly = value;
            WpfUtil.SetVisibility(!displayOnly, FieldsChooserBorder);
            WpfUtil.SetVisibility(displayOnly, DataPanel);
        }

        private void OnCheckBoxToggled(object sender, RoutedEventArgs e)
        {
            if (!isSyncing)
            {
                RaiseChanged(EventArgs.Empty);
            }
        }

        private void dje_zNZETSFSN2V6KF2Z_ejd(object sender, SelectionChangedEventArgs e)
        {
            if (isSyncing)
            {
                return;
            }

            ServiceNowParameterControl columnCombo = (ServiceNowParameterControl) sender;
            ((ColumnSelectionItem) columnCombo.Tag).DbColumnName = columnCombo.SelectedValue;
            RaiseChanged(EventArgs.Empty);
        }

        public ServiceNowColumnMappingCollection BuildColumnMappings()
        {
            ServiceNowColumnMappingCollection result = new ServiceNowColumnMappingCollection();
            if (CollectionUtil.IsListNullOrEmpty(rows))
            {
                return result;
            }

            foreach (ColumnSelectionItem item in rows)
            {
                if (item.IsSelected)
                {
                    result.Add(new NamePair(item.ColumnName, item.DbColumnName));
                }
            }

            return result;
        }

        public void AddChanged(EventHandler handler)
        {
            EventHandler current = changed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler) Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref changed, combined, original);
            } while ((object)current != original);
        }

        public void RemoveChanged(EventHandler handler)
        {
            EventHandler current = changed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler remaining = (EventHandler) Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref changed, remaining, original);
            } while ((object)current != original);
        }

        private void RaiseChanged(EventArgs e)
        {
            changed?.Invoke(this, e);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548641266), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal Delegate CreateEventDelegate(Type type, string handler)
        {
            return Delegate.CreateDelegate(type, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ParameterControl = (PrevalidationLabel) target;
                    break;
                case 2:
                    FieldsChooserBorder = (Border) target;
                    break;
                case 3:
                    MorphColumns = (HeaderedItemsControl) target;
                    break;
                case 5:
                    DataPanel = (DockPanel) target;
                    break;
                case 6:
                    RemoveButtonBar = (IconLabel) target;
                    break;
                case 7:
                    ColumnSelectionList = (CheckableListBox) target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 4)
            {
                ((CheckBox) target).Checked += OnCheckBoxToggled;
                ((CheckBox) target).Unchecked += OnCheckBoxToggled;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CancelPendingLoad();
        }

        private void OnGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (((ItemsControl) MorphColumns).ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                SyncCheckBoxes();
            }
        }

        private sealed class ColumnMappingRow : ColumnSelectionItem
        {
            private IReadOnlyDictionary<string, string> displayNames;

            public ColumnMappingRow(string columnName, string dbColumnName, bool isSelected, bool isMissing, int index)
                : base(columnName, dbColumnName, isSelected, isMissing, index)
            {
            }

            public IReadOnlyDictionary<string, string> GetDisplayNames()
            {
                return displayNames;
            }

            public void SetDisplayNames(IReadOnlyDictionary<string, string> names)
            {
                displayNames = names;
            }

            public override string ToString()
            {
                string label, displayName;
                label = GetDisplayNames() != null && GetDisplayNames().TryGetValue(DbColumnName, out displayName)
                    ? displayName
                    : DbColumnName;
                return ColumnName + " : " + label;
            }
        }
    }
}
#pragma warning restore 1591
