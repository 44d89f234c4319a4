/*
 * Edits one chart series through selectors for style, column, aggregation, color and plot size.
 * The constructor fills the selectors with their options, LoadFromSeries copies the series values
 * into them, and HasChanges and IsValid compare and check the current choices. CreateSeries then
 * writes the choices back into the edited series and packs chart snapshots into a ChangeRecorder.
 * The style, aggregation and size values pass through their selectors as plain integer casts of
 * the enums.
 */
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for SeriesEditor.xaml
    /// </summary>
    internal sealed partial class SeriesEditor : AnalysisEditor
    {
        /// <summary>
        /// The series this editor reads from and writes into; CreateSeries changes it in place and
        /// GetEditorKey returns it.
        /// </summary>
        Series editedSeries;
        /// <summary>
        /// The chart handed in by the caller; CreateSeries reads it only through Clone calls, and
        /// ShowChanges passes it to a ChartStyleEditor.
        /// </summary>
        ChartCore originalChartToModify;

        /// <summary>
        /// Instantiates a new control.
        /// </summary>
        public SeriesEditor(Series editedSeries, ChartCore modifiableChart)
        {
            this.InitializeComponent();
            this.editedSeries = editedSeries;
            this.originalChartToModify = modifiableChart;
            // Four style options are added in the order plot, mean, bar, pie, each with its image
            // taken from the app shell.
            this.StyleSelector.AddImageOption(Strings.ColumnCaptionPlot, AppShell.GetImage(Strings.PlotImageKey), null, null, true, Orientation.Vertical, null);
            this.StyleSelector.AddImageOption(Strings.ColumnCaptionMean, AppShell.GetImage(Strings.MeanImageKey), null, null, true, Orientation.Vertical, null);
            this.StyleSelector.AddImageOption(Strings.ColumnCaptionBar, AppShell.GetImage(Strings.BarImageKey), null, null, true, Orientation.Vertical, null);
            this.StyleSelector.AddImageOption(Strings.ColumnCaptionPie, AppShell.GetImage(Strings.PieImageKey), null, null, true, Orientation.Vertical, null);
            this.AggregationSelector.SetOptions(new string[] { Strings.Aggregation_Count, Strings.Aggregation_Sum, Strings.Aggregation_Mean });
            // Each dot is a circle of radius r centred at (r, r), so its bounds start at the
            // origin: diameters 2, 6 and 10 for small, medium and big, each shown in a 24 by 24
            // area.
            System.Windows.Shapes.Path smallDot = new System.Windows.Shapes.Path() { Fill = Brushes.Black, Data = new EllipseGeometry(new Point(1, 1), 1, 1) };
            System.Windows.Shapes.Path mediumDot = new System.Windows.Shapes.Path() { Fill = Brushes.Black, Data = new EllipseGeometry(new Point(3, 3), 3, 3) };
            System.Windows.Shapes.Path bigDot = new System.Windows.Shapes.Path() { Fill = Brushes.Black, Data = new EllipseGeometry(new Point(5, 5), 5, 5) };
            this.SizeSelector.AddVisualOption(Strings.Small, smallDot, 24, 24, null);
            this.SizeSelector.AddVisualOption(Strings.Medium, mediumDot, 24, 24, null);
            this.SizeSelector.AddVisualOption(Strings.Big, bigDot, 24, 24, null);
            // The default and standard colors come from the app shell and the saved preferences;
            // ColorPickerColorChanged writes custom colors back into the same preferences.
            this.ColorSelector.SetDefaultColor(AppShell.GetDefaultColor());
            this.ColorSelector.SetStandardColors(AppShell.GetPreferences().CustomColors.ToWpfColors());
            // Registered last, after every selector has its options.
            this.RegisterEditorChildren(this.ContentGrid.Children);
        }

        /// <inheridoc />
        public override object GetEditorKey()
        {
            // The edited series instance itself serves as the key for this editor.
            return this.editedSeries;
        }

        /// <inheridoc />
        public override string GetSettingCaption()
        {
            return Strings.AddColumn;
        }

        /// <inheridoc />
        public override string GetCategory()
        {
            return Strings.ChartCategory;
        }

        /// <inheridoc />
        public override string MiniHelp
        {
            get
            {
                return Strings.AddColumnHelp;
            }
        }

        /// <inheridoc />
        public override ImageSource GetIcon()
          => Icons.GetSeriesStyleImage(this.GetStyle());

        /// <inheridoc />
        public override void LoadFromSeries()
        {
            // Style is set first; the remaining controls follow the series field by field.
            this.SetStyle(this.editedSeries.Style);

            // Calculated data sources get column suggestions built from the source and the current
            // column name; other sources get no suggestion list, only the series' column as the
            // selection.
            if (MetaDataset.IsCalculated(this.GetOriginalDataSource()))
            {
                this.ColumnPicker.SetSuggestedValuesAndSelectedValue(ActionValueFormatter.GetColumnSuggestions(this.GetOriginalDataSource(), this.editedSeries.ColumnName), this.editedSeries.ColumnName, false);
            }
            else
            {
                ((ColumnMappingItem)this.ColumnPicker).SetSuggestedValuesAndSelectedValue((IEnumerable<string>)null, this.editedSeries.ColumnName, false);
            }

            this.Aggregation = this.editedSeries.Aggregation;
            this.SetColor(this.editedSeries.Color);
            this.SetSize(this.editedSeries.Size);
        }

        /// <inheridoc />
        public override bool HasChanges()
        {
            // True as soon as any of the five edited values differs from the series; for example,
            // a changed color alone makes it true.
            return (this.GetStyle() != this.editedSeries.Style) || (this.ColumnName != this.editedSeries.ColumnName) || (this.Aggregation != this.editedSeries.Aggregation) || (this.GetColor() != this.editedSeries.Color) || (this.GetSize() != this.editedSeries.Size);
        }

        /// <inheridoc />
        public override bool IsValid()
        {
            // Only the column choice is validated, with the select-column message passed for the
            // failing case.
            return this.ColumnPicker.ValidateSelection(Strings.SelectColumnMessage, null);
        }

        /// <inheridoc />
        public override ChangeRecorder CreateSeries()
        {
            // This snapshot is taken before the series fields are overwritten by the assignments
            // below.
            ChartCore clonedChartToModify = this.originalChartToModify.Clone();
            // True when neither aggregation nor column changed, so only style, color or size can
            // differ: changing just the color gives true, picking another column gives false. It
            // has to be computed before the series is overwritten.
            bool plotAndMeanUpdate = this.editedSeries.Aggregation==this.Aggregation && this.editedSeries.ColumnName == this.ColumnName;
            this.editedSeries.Style = this.GetStyle();
            this.editedSeries.ColumnName = this.ColumnName;
            this.editedSeries.Aggregation = this.Aggregation;
            this.editedSeries.Color = this.GetColor();
            this.editedSeries.Size = this.GetSize();
            // The descriptor gets a clone of the snapshot taken before the assignments and a fresh
            // clone of the chart taken after them.
            ChangeRecorder result = new ChangeRecorder(new SeriesDescriptor(this.GetChartElement().GetCaption(), Strings.ColumnSettingsCaption, clonedChartToModify.Clone(), this.originalChartToModify.Clone()));
            result.SetPlotAndMeanUpdate(plotAndMeanUpdate);
            return result;
        }

        /// <inheridoc />
        public override bool ShowChanges()
        {
            // Shows the chart through a new style editor over the original chart; always reports
            // true.
            this.ChartDisplayCallback(new ChartStyleEditor(this.originalChartToModify));
            return true;
        }

        void HandleColumnSelectionChanged(object sender, System.EventArgs e)
        {
            // The size controls are hidden for the pie style and shown for every other style, then
            // listeners are told that sync state and unsaved changes may differ.
            WpfUtil.SetVisibility(this.GetStyle() != SeriesStyle.Pie, this.SizeLabel, this.SizeSelector);
            this.RaiseSyncStatusMaybeChanged(EventArgs.Empty);
            this.RaiseUnsavedModificationsChanged(EventArgs.Empty);
        }

        void ColorPickerColorChanged(object sender, EventArgs e)
        {
            // Stores the picker's custom color in the shared preferences, which the constructor
            // reads for its standard colors.
            AppShell.GetPreferences().CustomColors.SetColor(this.ColorSelector.GetCustomColor());
        }

        /// <summary>
        /// Gets the column name used to form the series.
        /// </summary>
        public string ColumnName
        {
            get
            {
                // Read live from the picker, so HasChanges and CreateSeries see the current
                // selection.
                return this.ColumnPicker.SelectedValue;
            }
        }

        /// <summary>
        /// Gets the series style.
        /// </summary>
        public SeriesStyle GetStyle()
        {
            // A plain cast of the selector's integer; nothing checks that it names a defined
            // style.
            return (SeriesStyle)this.StyleSelector.GetEnumValue();
        }

        /// <summary>
        /// Sets the series style.
        /// </summary>
        public void SetStyle(SeriesStyle value)
        {
            this.StyleSelector.SetEnumValue((int)value);
        }

        /// <summary>
        /// Gets or sets the aggregation of the series.
        /// </summary>
        public SeriesAggregation Aggregation
        {
            get
            {
                return (SeriesAggregation)this.AggregationSelector.GetEnumValue();
            }

            set
            {
                this.AggregationSelector.SetEnumValue((int)value);
            }
        }

        /// <summary>
        /// Gets the color of the series.
        /// </summary>
        public System.Windows.Media.Color GetColor()
        {
            return this.ColorSelector.GetColor();
        }

        /// <summary>
        /// Sets the color of the series.
        /// </summary>
        public void SetColor(System.Windows.Media.Color value)
        {
            this.ColorSelector.SetColor(value);
        }

        /// <summary>
        /// Gets the plot size of the series.
        /// </summary>
        public SeriesPlotSize GetSize()
        {
            return (SeriesPlotSize)this.SizeSelector.GetEnumValue();
        }

        /// <summary>
        /// Sets the plot size of the series.
        /// </summary>
        public void SetSize(SeriesPlotSize value)
        {
            this.SizeSelector.SetEnumValue((int)value);
        }
    }
}
