using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Views {
    internal sealed class ExtractJsonColumnsEditor : UserControl, System.Windows.Markup.IComponentConnector {
        private ActionContainer? actionContainer;
        private Func<string, string>? columnNameTransform;
        private ExtractJsonColumnNamesMode namesMode;

        private EventHandler? columnsChanged;

        private bool showValues = true;

        public ExtractJsonColumnsEditor() {
            InitializeComponent();

            columnsList.ItemContainerGenerator.StatusChanged += (_, _) => {
                if(columnsList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                    foreach(Morph.CSContracts.Actions.ExtractJsonColumn col in columnsList.Items) {
                        ActionTextBox valueTextBox = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<ActionTextBox>(columnsList, col, ResourceStrings.ResolveString(548606107), true)!;
                        TextBlock dataDriverLabel = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<TextBlock>(columnsList, col, ResourceStrings.ResolveString(548606087), false)!;
                        ColumnDefinition dataDriverColumn = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<ColumnDefinition>(columnsList, col, ResourceStrings.ResolveString(548606136), false)!;
                        ColumnDefinition dataDriverSpacingColumn = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<ColumnDefinition>(columnsList, col, ResourceStrings.ResolveString(548606116), false)!;
                        dataDriverColumn.Width = GetNamesMode() == ExtractJsonColumnNamesMode.Explicit ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                        dataDriverSpacingColumn.Width = GetNamesMode() == ExtractJsonColumnNamesMode.Explicit ? new GridLength(20) : new GridLength(0);
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetNamesMode() == ExtractJsonColumnNamesMode.Explicit, valueTextBox, dataDriverLabel);

                        ActionTextBox colTextBox = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<ActionTextBox>(columnsList, col, ResourceStrings.ResolveString(548606036), true)!;
                        colTextBox.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548606067), GetColumnNameTransform());
                        colTextBox.SetActionEnabled(showValues);
                    }
                }
            };

            ((System.Collections.Specialized.INotifyCollectionChanged)columnsList.Items).CollectionChanged += (_, args) => {
                if(args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) {
                    UpdateLayoutState();
                }
            };
        }

        public ActionContainer? GetActionContainer() {
            return actionContainer;
        }

        public void SetActionContainer(ActionContainer? value) {
            actionContainer = value;
        }

        public Func<string, string>? GetColumnNameTransform() {
            return columnNameTransform;
        }

        public void SetColumnNameTransform(Func<string, string>? value) {
            columnNameTransform = value;
        }

        private void OnColumnsChanged(EventArgs eventArgs) {
            columnsChanged?.Invoke(this, eventArgs);
        }


        private void dje_zLUV5V4J74UBYU5Z_ejd(object sender, RoutedEventArgs e) {
            if(ListReorderDialog<Morph.CSContracts.Actions.ExtractJsonColumn>.Reorder(GetColumns(), ResourceStrings.ResolveString(548605982), null, Morph.CSContracts.Localization.Localizer.Localize<ExtractJsonColumnsEditor>(ResourceStrings.ResolveString(548613892)), null, null, Window.GetWindow(this))) {
                OnColumnsChanged(EventArgs.Empty);
            }
        }

        private void dje_z9JVLNYAV9LRWT9Z_ejd(object sender, RoutedEventArgs e) {
            GetColumns().Add(new ExtractJsonColumn());
            GetActionContainer()?.Resize();
            OnColumnsChanged(EventArgs.Empty);
        }

        private void dje_zGMUHHJET4QUWPQQ_ejd(object sender, RoutedEventArgs e) {
            ImageButton button = (ImageButton)sender;
            GetColumns().Remove((ExtractJsonColumn)button.Tag);
            GetActionContainer()?.Resize();
            OnColumnsChanged(EventArgs.Empty);
        }

        private void dje_zFRXE78SZ8RGXHECS4N3P5_ejd(object sender, TextChangedEventArgs e) {
            OnColumnsChanged(EventArgs.Empty);
        }

        private void dje_zNAFVFE93DTMFKAQ_ejd(object sender, TextChangedEventArgs e) {
            OnColumnsChanged(EventArgs.Empty);
        }

        internal HeaderedItemsControl columnsList;
        internal ColumnDefinition nameColumn;
        internal ColumnDefinition valueColumn;
        internal TextBlock emptyHintText;
        internal ImageButton removeButton;
        internal IconLabel helpPanel;

        private bool contentLoaded = false;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if(contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548605967), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.columnsList = ((System.Windows.Controls.HeaderedItemsControl)(target));
                return;
            case 2:
                this.nameColumn = ((System.Windows.Controls.ColumnDefinition)(target));
                return;
            case 3:
                this.valueColumn = ((System.Windows.Controls.ColumnDefinition)(target));
                return;
            case 4:
                this.emptyHintText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 5:
                this.removeButton = ((Morph.Controls.ImageButton)(target));
            return;
            case 6:
            this.helpPanel = ((IconLabel)(target));
            return;
            }
            this.contentLoaded = true;
        }

        public void SetShowValues(bool value) {
            showValues = value;
            Morph.Wpf.Common.Utils.WpfUtil.RefreshItemsControl(columnsList);
        }

        public ExtractJsonColumnNamesMode GetNamesMode() {
            return namesMode;
        }

        public void SetNamesMode(ExtractJsonColumnNamesMode value) {
            namesMode = value;
            Morph.Wpf.Common.Utils.WpfUtil.RefreshItemsControl(columnsList);
            UpdateLayoutState();
        }

        private void UpdateLayoutState() {
            removeButton.IsEnabled = columnsList.Items.Count > 1;
            nameColumn.Width = GetNamesMode() == ExtractJsonColumnNamesMode.Explicit ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            valueColumn.Width = GetNamesMode() == ExtractJsonColumnNamesMode.Explicit ? new GridLength(20) : new GridLength(0);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetNamesMode() == ExtractJsonColumnNamesMode.Explicit, emptyHintText);
        }

        public Morph.CSContracts.Actions.ExtractJsonColumnCollection GetColumns() {
            return (Morph.CSContracts.Actions.ExtractJsonColumnCollection)columnsList.ItemsSource;
        }

        public void SetColumns(Morph.CSContracts.Actions.ExtractJsonColumnCollection value) {
            columnsList.ItemsSource = null;
            columnsList.ItemsSource = value;
            UpdateLayoutState();
        }

        public void AddColumnsChanged(EventHandler value) {
            EventHandler? handler = columnsChanged;
            EventHandler? eventHandlerT;
            EventHandler? eventHandler;
            do {
                eventHandlerT = handler;
                eventHandler = (EventHandler?)System.Delegate.Combine(eventHandlerT, value);
                handler = System.Threading.Interlocked.CompareExchange(ref columnsChanged, eventHandler, eventHandlerT);
            }
            while ((object?)handler != eventHandlerT);
        }

        public void RemoveColumnsChanged(EventHandler value) {
            EventHandler? handler = columnsChanged;
            EventHandler? eventHandlerT;
            EventHandler? eventHandler;
            do {
                eventHandlerT = handler;
                eventHandler = (EventHandler?)System.Delegate.Remove(eventHandlerT, value);
                handler = System.Threading.Interlocked.CompareExchange(ref columnsChanged, eventHandler, eventHandlerT);
            }
            while ((object?)handler != eventHandlerT);
        }
    }
}
