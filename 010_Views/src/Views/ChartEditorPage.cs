/*
 * Editor page for one chart: it shows the chart's source table, style, bar composition and first
 * category, and writes changes made in those controls back to the chart document held by the
 * editor host. RefreshContent pushes model values into the controls while their change handlers
 * are detached. The handlers push control values back through SetChartProperty, so filling the
 * controls does not write into the document. The style and composition selectors are index based:
 * enum values are cast to and from selected indexes, which ties the order of items added in the
 * constructor to the enum numbering. The markup is loaded once by InitializeComponent, and the
 * named elements arrive through Connect.
 */
#pragma warning disable 1591

namespace Views
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shell;
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// Overrides the caption, subtitle, footer, icon and read-only hooks of AxisContent; no field
    /// here holds the chart, which is fetched from the editor host on demand.
    /// </summary>
    internal sealed class ChartEditorPage : AxisContent, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// The element fields below are null until Connect fills them while InitializeComponent
        /// loads the markup, so the constructor must call InitializeComponent before touching any
        /// of them.
        /// </summary>
        internal System.Windows.Controls.Grid RootGrid;
        
        internal ThemedImageControl PlaceholderPanel;
        
        internal TableChooserViewModel TablePicker;
        
        internal OptionSelector StyleSelector;
        
        internal System.Windows.Controls.TextBlock TitleText;
        
        internal OptionSelector CompositionSelector;
        
        internal LabeledIconButton LegendPanel;
        
        internal SeriesToolbar ChartHost;
        
        internal IconTextItem ToolbarHost;
        
        /// <summary>
        /// Guards InitializeComponent so the markup is loaded at most once per instance.
        /// </summary>
        private bool contentLoaded;
        
        public ChartEditorPage() {
            this.InitializeComponent();
            // Items are added in order and GetChartStyle casts the selected index straight to
            // ChartStyle, so the first image is style value 0 and the second is value 1;
            // reordering these calls changes which style is stored.
            this.StyleSelector.AddImage(((string)(ResourceStrings.Lookup(1419673347))), null, null, null, true, System.Windows.Controls.Orientation.Vertical, null);
            this.StyleSelector.AddImage(((string)(ResourceStrings.Lookup(1419673362))), null, null, null, true, System.Windows.Controls.Orientation.Vertical, null);
            // Three entries for indexes 0, 1 and 2, read back by GetCompositionType as
            // BarCompositionType values; choosing the third entry, for example, stores value 2.
            this.CompositionSelector.AddItems(new string[] {
                        ((string)(ResourceStrings.Lookup(1419673379))),
                        ((string)(ResourceStrings.Lookup(1419673395))),
                        ((string)(ResourceStrings.Lookup(1419673405)))});
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public override object GetChartData() {
            // Hands out the chart fetched through GetChart, so it reflects whatever document the
            // editor host currently holds.
            return this.GetChart();
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public override string GetCaption() {
            return ((string)(ResourceStrings.Lookup(1419673544)));
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public override string GetSubtitle() {
            return ((string)(ResourceStrings.Lookup(1419673577)));
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public override string GetFooterText() {
            return ((string)(ResourceStrings.Lookup(1419673589)));
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public override System.Windows.Media.ImageSource GetIcon() {
            return AppServices.GetImage(((string)(ResourceStrings.Lookup(1419672762))));
        }
        
        /// <summary>
        /// Always writable: the page edits the chart through SetChartProperty.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public override bool IsReadOnly() {
            return false;
        }
        
        public override void RefreshContent() {
            // The placeholder is visible only when the project has no tables; a count of 0 shows
            // it, and any other count hides it.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.GetProject().Tables.Count == 0), this.PlaceholderPanel);
            // The table handler is detached while the picker is refilled, so loading tables does
            // not call OnSourceTableChanged and write a property change back into the document.
            this.TablePicker.SelectedTableChanged -= new System.EventHandler(this.OnSourceTableChanged);
            // A stored source name that no longer resolves to a table (name set, SourceTable null)
            // makes the picker start a new table with that name; otherwise it lists the project's
            // tables with the current source selected.
            if (((string.IsNullOrEmpty(this.GetChart().SourceTableName) == false) && (this.GetChart().SourceTable == null)))
            {
                this.TablePicker.BeginNewTable(this.GetProject().Tables, this.GetChart().SourceTableName, null, true, null);
            }
            else
            {
                this.TablePicker.LoadTables(this.GetProject().Tables, this.GetChart().SourceTable, null, null);
            }
            this.TablePicker.SelectedTableChanged += new System.EventHandler(this.OnSourceTableChanged);
            // Same detach, set, reattach order as the table picker, so applying the stored style
            // does not trigger OnStyleChanged.
            this.StyleSelector.SelectionChanged -= new System.EventHandler(this.OnStyleChanged);
            this.SetChartStyle(this.GetChart().Style);
            this.StyleSelector.SelectionChanged += new System.EventHandler(this.OnStyleChanged);
            this.CompositionSelector.SelectionChanged -= new System.EventHandler(this.OnCompositionChanged);
            this.SetCompositionType(this.GetChart().BarCompositionType);
            this.CompositionSelector.SelectionChanged += new System.EventHandler(this.OnCompositionChanged);
            // Reads Categories[0] directly, so the chart must hold at least one category; a
            // missing category gets the warning icon, and any other category has its icon cleared
            // with null.
            this.LegendPanel.SetLabel(this.GetChart().Categories[0].DisplayName);
            this.LegendPanel.SetCaption(this.GetChart().Categories[0].DisplayName);
            this.LegendPanel.SetIcon((this.GetChart().Categories[0].IsMissing ? AppServices.GetWarningIcon() : null));
            // The chart host receives the current document and this page as its controller.
            this.ChartHost.SetSource(this.GetEditorHost().GetChartDocument());
            this.ChartHost.SetController(this);
        }
        
        /// <summary>
        /// Each call walks from the editor host through the document to the chart again, so the
        /// handlers always act on the document's current chart.
        /// </summary>
        private Morph.CSContracts.Chart GetChart() {
            return this.GetEditorHost().GetChartDocument().GetChart();
        }
        
        private void OnSourceTableChanged(object e, System.EventArgs v) {
            // Stores the picker's selection under a property name looked up from the resource
            // table; unlike the style and composition handlers, it passes true as the final
            // argument.
            this.GetEditorHost().GetChartDocument().SetChartProperty(this.GetChart(), ((string)(ResourceStrings.Lookup(1419673496))), this.GetSelectedTable(), true);
        }
        
        private void OnStyleChanged(object e, System.EventArgs v) {
            this.GetEditorHost().GetChartDocument().SetChartProperty(this.GetChart(), ((string)(ResourceStrings.Lookup(1419673518))), this.GetChartStyle(), false);
        }
        
        private void OnCompositionChanged(object e, System.EventArgs v) {
            this.GetEditorHost().GetChartDocument().SetChartProperty(this.GetChart(), ((string)(ResourceStrings.Lookup(1419673530))), this.GetCompositionType(), false);
        }
        
        private void OnCategoryClick(object e, System.Windows.RoutedEventArgs v) {
            this.GetEditorHost().ShowEditor(new CategorySortEditor(this.GetChart().Categories[0]));
        }
        
        private void OnToolbarChanged(object e, System.EventArgs v) {
            // Relays the toolbar change as this page's own content change, passing the same event
            // arguments along.
            this.OnContentChanged(v);
        }
        
        private void OnChartSettingsClick(object e, System.Windows.RoutedEventArgs v) {
            this.GetEditorHost().ShowEditor(new ChartSettingsEditor(this.GetChart()));
        }
        
        private Morph.CSContracts.Table GetSelectedTable() {
            return this.TablePicker.GetSelectedTable();
        }
        
        /// <summary>
        /// Direct cast of the selected index; see the constructor for the order of index to value.
        /// </summary>
        public Morph.CSContracts.ChartStyle GetChartStyle() {
            return ((Morph.CSContracts.ChartStyle)(this.StyleSelector.GetSelectedIndex()));
        }
        
        /// <summary>
        /// Inverse of GetChartStyle; this works only while style values match item positions.
        /// </summary>
        public void SetChartStyle(Morph.CSContracts.ChartStyle e) {
            this.StyleSelector.SetSelectedIndex(((int)(e)));
        }
        
        public Morph.CSContracts.BarCompositionType GetCompositionType() {
            return ((Morph.CSContracts.BarCompositionType)(this.CompositionSelector.GetSelectedIndex()));
        }
        
        public void SetCompositionType(Morph.CSContracts.BarCompositionType e) {
            this.CompositionSelector.SetSelectedIndex(((int)(e)));
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(((string)(ResourceStrings.Lookup(1419669585))), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Builds a delegate of the requested type bound to this page, looking up the handler
        /// method by name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            System.Delegate result = System.Delegate.CreateDelegate(delegateType, this, handler);
            return result;
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // The markup loader calls this once per named element with its id; ids 1 to 9 fill the
            // element fields, and no event handlers are attached here.
            switch (connectionId)
            {
            case 1:
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.PlaceholderPanel = ((ThemedImageControl)(target));
            return;
            case 3:
            this.TablePicker = ((TableChooserViewModel)(target));
            return;
            case 4:
            this.StyleSelector = ((OptionSelector)(target));
            return;
            case 5:
            this.TitleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.CompositionSelector = ((OptionSelector)(target));
            return;
            case 7:
            this.LegendPanel = ((LabeledIconButton)(target));
            return;
            case 8:
            this.ChartHost = ((SeriesToolbar)(target));
            return;
            case 9:
            this.ToolbarHost = ((IconTextItem)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
