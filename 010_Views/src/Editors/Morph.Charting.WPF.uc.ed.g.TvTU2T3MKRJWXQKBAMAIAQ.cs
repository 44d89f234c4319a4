/*
 * Provides an editor for one chart series. The constructor fills the style, aggregation, size and
 * color pickers, and ApplySeries copies the series' values into them. HasChanges compares the
 * pickers with the series, and BuildUpdate writes the pickers back into the series and wraps
 * before and after clones of the chart in a change record. Style, aggregation and size are stored
 * as picker indexes cast to their enums, so the order in which items are added must match the
 * order of the enum values.
 */
namespace Editors {
    internal sealed partial class SeriesEditor : EditorBase {
    
        /// <summary>
        /// The series being edited: ApplySeries reads from it and BuildUpdate writes into it in
        /// place.
        /// </summary>
        private Morph.CSContracts.Charting.Series series;
        
        /// <summary>
        /// The chart is cloned around each update for the change record, and it is passed back to
        /// ChartHost when navigating back.
        /// </summary>
        private Morph.CSContracts.Charting.ChartCore chart;
        
        public SeriesEditor(Morph.CSContracts.Charting.Series series, Morph.CSContracts.Charting.ChartCore chart) {
            this.InitializeComponent();
            this.series = series;
            this.chart = chart;
            // GetStyle casts the selected index straight to SeriesStyle, so these four items must
            // be added in the enum's value order.
            this.StyleSelector.AddIconItem(StringTable.Get(1647254841), AppIcons.GetIcon(StringTable.Get(1647254838)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, null);
            this.StyleSelector.AddIconItem(StringTable.Get(1647254854), AppIcons.GetIcon(StringTable.Get(1647254876)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, null);
            this.StyleSelector.AddIconItem(StringTable.Get(1647254893), AppIcons.GetIcon(StringTable.Get(1647254907)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, null);
            this.StyleSelector.AddIconItem(StringTable.Get(1647254900), AppIcons.GetIcon(StringTable.Get(1647254913)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, null);
            // These three entries line up by index with SeriesAggregation values in the
            // Aggregation property, so their order matters.
            this.AggregationSelector.AddItems(new string[] {
                        StringTable.Get(1647254929),
                        StringTable.Get(1647309768),
                        StringTable.Get(1647254959)});
            // Each dot is centered at (r, r) with radius r, so its bounds start at the origin:
            // radii 1, 3 and 5 give dots 2, 6 and 10 units wide, each placed in a 24 by 24 item.
            System.Windows.Shapes.Path smallDot = new System.Windows.Shapes.Path {
                Fill = System.Windows.Media.Brushes.Black,
                Data = new System.Windows.Media.EllipseGeometry(new System.Windows.Point(1, 1), 1, 1)};
            System.Windows.Shapes.Path mediumDot = new System.Windows.Shapes.Path {
                Fill = System.Windows.Media.Brushes.Black,
                Data = new System.Windows.Media.EllipseGeometry(new System.Windows.Point(3, 3), 3, 3)};
            System.Windows.Shapes.Path largeDot = new System.Windows.Shapes.Path {
                Fill = System.Windows.Media.Brushes.Black,
                Data = new System.Windows.Media.EllipseGeometry(new System.Windows.Point(5, 5), 5, 5)};
            this.SizeSelector.AddShapeItem(StringTable.Get(1647254949), smallDot, new System.Nullable<double>(((double)(24))), new System.Nullable<double>(((double)(24))), null);
            this.SizeSelector.AddShapeItem(StringTable.Get(1647254961), mediumDot, new System.Nullable<double>(((double)(24))), new System.Nullable<double>(((double)(24))), null);
            this.SizeSelector.AddShapeItem(StringTable.Get(1647254988), largeDot, new System.Nullable<double>(((double)(24))), new System.Nullable<double>(((double)(24))), null);
            this.ColorSelector.SetColors(AppIcons.GetPaletteColors());
            // Loads the custom colors from shared settings; ColorSelector_CustomColorsChanged
            // writes them back.
            this.ColorSelector.SetCustomColors(AppIcons.GetSettings().CustomColors.GetColors());
            // Called after every picker has been filled.
            this.RegisterInputs(this.LayoutGrid.Children);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override object GetSeries() {
            return this.series;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override string GetTitle() {
            return StringTable.Get(1647248984);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override string GetDescription() {
            return StringTable.Get(1647290988);
        }
        
        public override string MiniHelp {
            get {
                return StringTable.Get(1647255002);
            }
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override System.Windows.Media.ImageSource GetIcon() {
            // Uses the style currently selected in the picker rather than the stored series style,
            // so the icon follows unsaved edits.
            return IconCatalog.GetSeriesIcon(this.GetStyle());
        }
        
        public override void ApplySeries() {
            // Copies every series value into the pickers; HasChanges compares against these same
            // five values.
            this.SetStyle(this.series.Style);
            if (Morph.CSContracts.MetaDataset.IsCalculated(this.GetDataset())) {
                // A calculated dataset supplies the column's values as choices; otherwise the
                // picker gets no item list but still receives the stored column name.
                this.ColumnSelector.SetItems(ColumnValues.GetValues(this.GetDataset(), this.series.ColumnName), this.series.ColumnName, false);
            }
            else {
                ((MissableComboBox)(this.ColumnSelector)).SetItems(null, this.series.ColumnName, false);
            }
            this.Aggregation = this.series.Aggregation;
            this.SetColor(this.series.Color);
            this.SetSize(this.series.Size);
        }
        
        public override bool HasChanges() {
            // Returns true as soon as any one of style, column, aggregation, color or size differs
            // from the series.
            return ((((this.GetStyle() != this.series.Style) 
                        || (this.ColumnName != this.series.ColumnName)) 
                        || (this.Aggregation != this.series.Aggregation))
                        || (this.GetColor() != this.series.Color)) 
                        || (this.GetSize() != this.series.Size);
        }
        
        public override bool HasErrors() {
            // The result is whatever ValidateNotEmpty reports for the column picker.
            return this.ColumnSelector.ValidateNotEmpty(StringTable.Get(1647297331), null);
        }
        
        public override ButtonState BuildUpdate() {
            // Snapshot the chart before any writes so the record can hold the old state.
            Morph.CSContracts.Charting.ChartCore before = chart.Clone();
            // This must be worked out before the assignments below, because afterwards the
            // comparison would always be true. If only color changes, styleOnly stays true; if the
            // column changes, it becomes false. Changes to style, color or size do not clear it.
            bool styleOnly = ((series.Aggregation == Aggregation) 
                        && (series.ColumnName == ColumnName));
            series.Style = GetStyle();
            series.ColumnName = ColumnName;
            series.Aggregation = Aggregation;
            series.Color = GetColor();
            series.Size = GetSize();
            // chart.Clone() is taken after the writes, so the record pairs a copy of the old state
            // with a copy of the new one.
            ButtonState state = new ButtonState(new ChartChangeRecord(GetEditorContext().GetActionId(), StringTable.Get(1647249145), before.Clone(), chart.Clone()));
            state.SetStyleOnly(styleOnly);
            return state;
        }
        
        public override bool NavigateBack() {
            // Returns to a chart host for the same chart and reports that navigation was handled.
            this.NavigateTo(new ChartHost(this.chart));
            return true;
        }
        
        private void StyleSelector_SelectionChanged(object sender, System.EventArgs e) {
            // Hint and size picker are hidden only for the Line style, which draws no markers; the
            // Point style and the others use marker size.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((this.GetStyle() != Morph.CSContracts.SeriesStyle.Line), this.HintText, this.SizeSelector);
            // Value change is raised before validity change.
            this.OnValueChanged(System.EventArgs.Empty);
            this.OnValidityChanged(System.EventArgs.Empty);
        }
        
        private void ColorSelector_CustomColorsChanged(object sender, System.EventArgs e) {
            // Persists the edited custom colors to settings so the constructor picks them up the
            // next time the editor is built.
            AppIcons.GetSettings().CustomColors.SetColors(this.ColorSelector.GetCustomColors());
        }
        
        public string ColumnName {
            get {
                // Read-only; the selection is set through SetItems in ApplySeries.
                return this.ColumnSelector.SelectedValue;
            }
        }
        
        public Morph.CSContracts.SeriesStyle GetStyle() {
            // The index maps directly to the enum, which relies on the item order set up in the
            // constructor.
            return ((Morph.CSContracts.SeriesStyle)(this.StyleSelector.GetSelectedIndex()));
        }
        
        public void SetStyle(Morph.CSContracts.SeriesStyle style) {
            this.StyleSelector.SetSelectedIndex(((int)(style)));
        }
        
        public Morph.CSContracts.SeriesAggregation Aggregation {
            get {
                return ((Morph.CSContracts.SeriesAggregation)(this.AggregationSelector.GetSelectedIndex()));
            }
            set {
                this.AggregationSelector.SetSelectedIndex(((int)(value)));
            }
        }
        
        public System.Windows.Media.Color GetColor() {
            return this.ColorSelector.GetSelectedColor();
        }
        
        public void SetColor(System.Windows.Media.Color color) {
            this.ColorSelector.SetSelectedColor(color);
        }
        
        public Morph.CSContracts.SeriesPlotSize GetSize() {
            // The index maps to SeriesPlotSize, so index 0 is the smallest dot added in the
            // constructor.
            return ((Morph.CSContracts.SeriesPlotSize)(this.SizeSelector.GetSelectedIndex()));
        }
        
        public void SetSize(Morph.CSContracts.SeriesPlotSize size) {
            this.SizeSelector.SetSelectedIndex(((int)(size)));
        }
    }
}
