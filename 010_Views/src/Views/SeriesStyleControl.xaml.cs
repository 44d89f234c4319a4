/*
 * Edits one chart series: its plot style, source column, aggregation, colour and point size. The
 * constructor fills the selectors, LoadFromSeries copies the series into them, and Validate checks
 * the column choice. RecordChanges logs each differing property, and ApplyToSeries writes the
 * values back to the series. Style, aggregation and size are stored as selector indexes that are
 * cast straight to their enums, so the order in which items are added fixes the enum value each
 * one stands for. Custom colours are shared through application settings and saved whenever the
 * picker's custom set changes.
 */
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Collections.Generic;
using System;
using System.Windows.Shapes;
using Microsoft.FSharp.Core;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Parameters;

namespace Views
{
    /// <summary>
    /// Interaction logic for SeriesStyleControl.xaml
    /// </summary>
    internal sealed partial class SeriesEditor : CategoryEditorBase
    {
        private Series mySeries;

        public SeriesEditor(Series series)
        {
            InitializeComponent();

            this.mySeries = series;

            // GetStyle casts the selected index to SeriesStyle, so the order of these four images
            // must follow that enum's numeric order.
            this.styleSelector.AddImage("Histogram", AppServices.LoadImage("pack://application:,,,/Morph.CSContracts;component/Images/histogram.png"), null, null, true, Orientation.Vertical, null);
            this.styleSelector.AddImage("Pie Chart", AppServices.LoadImage("pack://application:,,,/Morph.CSContracts;component/Images/piechart.png"), null, null, true, Orientation.Vertical, null);
            this.styleSelector.AddImage("Scatter Plot", AppServices.LoadImage("pack://application:,,,/Morph.CSContracts;component/Images/scatterplot.png"), null, null, true, Orientation.Vertical, null);
            this.styleSelector.AddImage("Line Chart", AppServices.LoadImage("pack://application:,,,/Morph.CSContracts;component/Images/linechart.png"), null, null, true, Orientation.Vertical, null);

            // Index 0 ("Sum") maps to SeriesAggregation value 0, and so on in this order.
            this.aggregationSelector.AddItems(new string[] { "Sum", "Count", "Average" });

            // Circles of radius 1, 3 and 5 are shown in 24x24 toggles; their order gives the
            // SeriesPlotSize values 0, 1 and 2 through GetSize.
            var smallPicture = new System.Windows.Shapes.Path() { Fill = System.Windows.Media.Brushes.Black, Data = new EllipseGeometry(new System.Windows.Point(1.0, 1.0), 1.0, 1.0) };
            var upscaledPicture = new System.Windows.Shapes.Path() { Fill = System.Windows.Media.Brushes.Black, Data = new EllipseGeometry(new System.Windows.Point(3.0, 3.0), 3.0, 3.0) };
            var largePicture = new System.Windows.Shapes.Path() { Fill = System.Windows.Media.Brushes.Black, Data = new EllipseGeometry(new System.Windows.Point(5.0, 5.0), 5.0, 5.0) };

            this.sizeSelector.AddToggle("Average Size", smallPicture, 24.0, 24.0, null);
            this.sizeSelector.AddToggle("Small For Many Points", upscaledPicture, 24.0, 24.0, null);
            this.sizeSelector.AddToggle("1 000 Point Size", largePicture, 24.0, 24.0, null);

            this.colorPicker.SetStandardColors(AppServices.GetStandardColors());
            this.colorPicker.SetCustomColors(AppServices.GetSettings().CustomColors.GetColors());

            // Called once every selector is filled, with the controls in chartGrid.
            AttachChangeHandlers(chartGrid.Children);
        }

        public override object GetEditedObject()
        {
            return mySeries;
        }

        public override string GetDisplayName()
        {
            return ResourceStrings.Lookup(1419672801);
        }

        public override string GetCategory()
        {
            return ResourceStrings.Lookup(1419670473);
        }

        public override string GetDescription()
        {
            return ResourceStrings.Lookup(1419670484);
        }

        public override ImageSource GetIcon()
        {
            // Reflects the style currently selected in the editor, not the one stored on the
            // series.
            return IconLoader.ForSeriesStyle(GetStyle());
        }

        public override void LoadFromSeries()
        {
            SetStyle(mySeries.Style);
            // Without a source table the column selector gets no list, but it keeps the series'
            // current column name.
            if (mySeries.Chart.SourceTable != null)
            {
                columnSelector.Initialize(ClipboardHelper.Format(mySeries.Chart.SourceTable.Output, mySeries.ColumnName), mySeries.ColumnName);
            }
            else
            {
                columnSelector.Initialize((IEnumerable<string>)null, mySeries.ColumnName);
            }
            this.Aggregation = mySeries.Aggregation;
            SetColor(mySeries.Color);
            SetSize(mySeries.Size);
        }

        public override void RecordChanges(ChangeRecorder changes)
        {
            // Opens a change group for this series; only properties whose editor value differs
            // from the series are added to it.
            changes.BeginObject(mySeries);

            if (GetStyle() != mySeries.Style)
                changes.AddChange("Style", mySeries.Style, GetStyle());

            if (ColumnName != mySeries.ColumnName)
            {
                // Logged under the name "Column", although the series property is ColumnName.
                changes.AddChange("Column", mySeries.ColumnName, ColumnName);
            }

            if (Aggregation != mySeries.Aggregation)
                changes.AddChange("Aggregation", mySeries.Aggregation, Aggregation);

            if (GetColor() != mySeries.Color)
                changes.AddChange("Color", mySeries.Color, GetColor());

            if (GetSize() != mySeries.Size)
                changes.AddChange("Size", mySeries.Size, GetSize());
        }

        public override bool Validate()
        {
            return columnSelector.ValidateSelection(ResourceStrings.Lookup(1419673030), null);
        }

        public override void ApplyToSeries()
        {
            mySeries.Style = GetStyle();
            mySeries.ColumnName = ColumnName;
            mySeries.Aggregation = Aggregation;
            mySeries.Color = GetColor();
            mySeries.Size = GetSize();
        }

        public override bool ConfirmChanges()
        {
            // Confirming moves the host back to a chart editor page and always reports success.
            GetEditorHost().ShowPage(new ChartEditorPage());
            return true;
        }

        private void OnStyleChanged(object sender, EventArgs e)
        {
            // Size settings do not apply to pie charts, so the size row is hidden for them. The
            // host update bracket groups the visibility change.
            GetEditorHost().BeginUpdate();
            WpfUtil.SetVisibility(GetStyle() != SeriesStyle.PieChart, new UIElement[] { sizeLabel, sizeSelector });
            GetEditorHost().EndUpdate();
        }

        private void OnCustomColorsChanged(object sender, EventArgs e)
        {
            // Saves the picker's custom colours into the shared settings, where the constructor
            // reads them for later editors.
            AppServices.GetSettings().CustomColors.SetColors(colorPicker.GetCustomColors());
        }

        public String ColumnName
        {
            get { return columnSelector.SelectedValue; }
        }

        public SeriesStyle GetStyle()
        {
            return (SeriesStyle)styleSelector.GetSelectedIndex();
        }

        public void SetStyle(SeriesStyle value)
        {
            styleSelector.SetSelectedIndex((int)value);
        }

        public SeriesAggregation Aggregation
        {
            get
            {
                return (SeriesAggregation)aggregationSelector.GetSelectedIndex();
            }
            set
            {
                aggregationSelector.SetSelectedIndex((int)value);
            }
        }

        public System.Windows.Media.Color GetColor()
        {
            return colorPicker.GetSelectedColor();
        }

        public void SetColor(System.Windows.Media.Color value)
        {
            colorPicker.SetSelectedColor(value);
        }

        public SeriesPlotSize GetSize()
        {
            return (SeriesPlotSize)sizeSelector.GetSelectedIndex();
        }

        public void SetSize(SeriesPlotSize value)
        {
            sizeSelector.SetSelectedIndex((int)value);
        }
    }
}
