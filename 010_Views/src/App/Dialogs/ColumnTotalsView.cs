namespace App.Dialogs
{
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.Engine;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    internal sealed class ColumnTotalsView : IObjectEditor, IComponentConnector {

        private ColumnTotalCollection _savedTotalColumnMappings;
        internal ValidatedTextBox TotalsLabelBox;
        internal SectionPanel TotalsPanel;
        internal MessageTextBlock MessageText;
        internal ColumnSelector ColumnMappingsControl;

        private bool _contentLoaded;

        public ColumnTotalsView() : base() {
            InitializeComponent();
        }

        public ReportTableView GetReportTableView() {
            return View as ReportTableView;
        }

        public override string Title { get { return StringTable.Get(1113246843); } }
        public override string MiniHelp { get { return StringTable.Get(1113076692); } }

        public override void InitializeValues() {
            SetTotalsLabelText(GetReportTableView().TotalsLabel);
            ShowTableStatus(Table);
            LoadColumns(Table);
            _savedTotalColumnMappings = GetReportTableView().ColumnTotals.Clone();
        }

        private void ShowTableStatus(Table table) {
            if ( table == null ) {
                MessageText.Text = StringTable.Get(1113076499);
                WpfUtil.SetVisibility(true, MessageText);
                return;
            }

            if ( table.IsOutputValid == false ) {
                MessageText.Text = StringTable.Get(1113075889);
                WpfUtil.SetVisibility(true, MessageText);
                return;
            }

            WpfUtil.SetVisibility(false, MessageText);
        }

        private void LoadColumns(Table table) {
            if ( table != null && table.IsOutputValid ) {
                ColumnMappingsControl.Initialize(table.Output.Dataset.FieldNames.ToList(), GetReportTableView().ColumnTotals);
            } else {
                ColumnMappingsControl.Initialize(GetReportTableView().ColumnTotals.ColumnNames.ToList(), GetReportTableView().ColumnTotals);
            }
        }

        private void ApplyTotalsLabel() {
            if ( GetTotalsLabelText() != GetReportTableView().TotalsLabel ) {
                GetEditorContext().NotifyPropertyChange(GetReportTableView(), StringTable.Get(1113075932), GetReportTableView().TotalsLabel, GetTotalsLabelText());
            }
        }

        private void ApplyColumnTotals() {
            if ( _savedTotalColumnMappings.SequenceEqual(GetReportTableView().ColumnTotals, new ColumnTotalComparer()) == false ) {
                GetEditorContext().NotifyPropertyChange(GetReportTableView(), StringTable.Get(1113075754), _savedTotalColumnMappings, GetReportTableView().ColumnTotals);
                _savedTotalColumnMappings = GetReportTableView().ColumnTotals.Clone();
                if ( GetReportTableView().ReportTable.IsTableMissing == false && GetReportTableView().HasTotals ) {
                    Morph.Engine.Totals.Calculate(GetReportTableView().ReportTable.Table.LastAction);
                }

                GetEditorContext().RefreshPreview();
            }
        }

        private void TotalsLabelBox_LostFocus(object sender, RoutedEventArgs e) {
            ApplyTotalsLabel();
        }

        /// <summary>
        /// When the RETURN key is pressed, the property value is set to the new value of the control.
        /// </summary>
        private void TotalsLabelBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.Key == Key.Return ) {
                ApplyTotalsLabel();
            }
        }

        private void ColumnMappingsControl_LostFocus(object sender, RoutedEventArgs e) {
            ColumnMappingsControl.ColumnTotalsChanged -= ColumnMappingsControl_ColumnTotalsChanged;
            ColumnMappingsControl.ApplyChanges();
            ApplyColumnTotals();
            ColumnMappingsControl.ColumnTotalsChanged += ColumnMappingsControl_ColumnTotalsChanged;
        }

        private void ColumnMappingsControl_ColumnTotalsChanged(object sender, EventArgs e) {
            if ( GetEditorContext() != null && GetEditorContext().IsUndoing() == false ) {
                ApplyColumnTotals();
            }
        }

        public string GetTotalsLabelText() {
            return TotalsLabelBox.Text;
        }

        public void SetTotalsLabelText(string value) {
            TotalsLabelBox.Text = value;
        }

        public override void OnTableChanged(Table table) {
            base.OnTableChanged(table);
            ShowTableStatus(table);
            LoadColumns(table);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public void InitializeComponent() {
            if ( _contentLoaded ) {
                return;
            }

            _contentLoaded = true;
            var resourceLocator = new Uri(StringTable.Get(1113075769), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "_contentLoaded")]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch ( connectionId ) {
            case 1:
                this.TotalsLabelBox = (ValidatedTextBox)target;
                break;
            case 2:
                this.TotalsPanel = (SectionPanel)target;
                break;
            case 3:
                this.MessageText = (MessageTextBlock)target;
                break;
            case 4:
                this.ColumnMappingsControl = (ColumnSelector)target;
                break;
            default:
                this._contentLoaded = true;
                break;
            }
        }
    }
}
