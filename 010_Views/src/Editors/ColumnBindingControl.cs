using System.Windows.Controls;
using Morph.CSContracts;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// ColumnBindingControl
    /// </summary>
    internal sealed class ColumnBindingControl : UserControl, IFilterPanel, 
        System.Windows.Markup.IComponentConnector
    {
        private MetaDataset metaDataset;

        private Table table;

        internal Morph.Controls.MissableComboBox ColumnSelector;

        internal FormatToggleControl CalculatedModeChooser;

        internal CellSetEditor CellSetView;

        private bool _contentLoaded;

        public ColumnBindingControl()
        {
            this.InitializeComponent();
            this.CellSetView.Initialize();
        }

        public void Bind(Table table, MetaDataset metaDataset, string columnName)
        {
            this.metaDataset = metaDataset;
            this.table = table;
            if (MetaDataset.IsCalculated(this.metaDataset))
            {
                this.ColumnSelector.Initialize(this.metaDataset.Dataset.FieldNames, columnName);
            }
        }

        public void RefreshCells()
        {
            this.CellSetView.Refresh();
        }

        private void OnColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.ColumnName))
            {
                return;
            }
            Column column = this.table.Columns.FindByKey(this.ColumnName);
            Morph.FSContracts.ColumnFormat format = column != null ? column.Format : default(Morph.FSContracts.ColumnFormat);
            CellSet cellSet = new CellSet();
            this.CellSetView.Load(cellSet, this.metaDataset, this.ColumnName, format);
        }

        public void Release()
        {
            this.CellSetView.Dispose();
        }

        private bool IsCalculatedMode()
        {
            return this.CalculatedModeChooser.SelectedIndex == 1;
        }

        public string ColumnName
        {
            get { return this.ColumnSelector.SelectedValue; }
        }

        public bool Validate()
        {
            if (!this.ColumnSelector.CheckSelected(ResourceStrings.Get(-272428386), null))
            {
                return false;
            }
            return true;
        }

        public void Apply()
        {
            AppActions.GetFilterManager().ApplyColumnFilter(this.ColumnName, this.CellSetView.GetCellSet(), this.IsCalculatedMode());
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Get(-272379590), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ColumnSelector = ((Morph.Controls.MissableComboBox)(target));
            return;
            case 2:
            this.CalculatedModeChooser = ((FormatToggleControl)(target));
            return;
            case 3:
            this.CellSetView = ((CellSetEditor)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
