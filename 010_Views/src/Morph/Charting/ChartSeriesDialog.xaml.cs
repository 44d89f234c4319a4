/*
 * Modal dialog that edits one chart series. The static ShowDialog sets Series and MetaDataset
 * before the window is shown. window_Loaded then loads the color palette and copies the series'
 * values into the controls. OK runs Validate, then Apply, which writes the values back to the
 * series. Each editable property reads or writes a control directly, and style, aggregation and
 * size are stored as selected indexes cast to their enums, so the dialog keeps no copy of the
 * values between load and OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.Wpf.Common.Mappers;
using Morph.Wpf.Common.Utils;


namespace Morph.Charting
{
   /// <summary>
   ///
   /// </summary>
   partial class ChartSeriesDialog
   {
      public ChartSeriesDialog()
      {
         InitializeComponent();

         // SeriesStyle casts ctlStyle.SelectedIndex to the enum, so these five buttons must stay
         // in SeriesStyle's numbering order; inserting one shifts every later style.
         this.ctlStyle.AddImageButton(SeriesStyle.Line.ToString(), ResourceLoader.GetImage("ChartLine"), null, null, null, null, true, Orientation.Vertical, null);
         this.ctlStyle.AddImageButton(SeriesStyle.Bar.ToString(), ResourceLoader.GetImage("ChartColumn"), null, null, null, null, true, Orientation.Vertical, null);
         this.ctlStyle.AddImageButton(SeriesStyle.Dot.ToString(), ResourceLoader.GetImage("ChartPoint"), null, null, null, null, true, Orientation.Vertical, null);
         this.ctlStyle.AddImageButton(SeriesStyle.Dash.ToString(), null, null, null, null, null, true, Orientation.Vertical, null);
         this.ctlStyle.AddImageButton(SeriesStyle.Area.ToString(), ResourceLoader.GetImage("ChartArea"), null, null, null, null, true, Orientation.Vertical, null);

         // Aggregation.
         // Item order must match SeriesAggregation numbering; the Aggregation property casts
         // SelectedIndex to the enum.
         this.ctlAggregation.AddItems(new[] { "Sum", "Count", "Count Distinct", "Average" });

         // Size.
         this.ctlSize.AddButton(SeriesPlotSize.Small.ToString(), new Path { Fill = Brushes.Black, Data = new EllipseGeometry(new Point(1, 1), 1, 1) }, 24, 24, null);  // (New instances for each one...)
         // Each dot is an ellipse of radius r centred at (r, r), so it fills a 2r square from the
         // origin: 2, 6 and 10 pixels across for small, medium and big. As with style, button
         // order must match SeriesPlotSize, since Size casts the index.
         this.ctlSize.AddButton(SeriesPlotSize.Medium.ToString(), new Path { Fill = Brushes.Black, Data = new EllipseGeometry(new Point(3, 3), 3, 3) }, 24, 24, null);
         this.ctlSize.AddButton(SeriesPlotSize.Big.ToString(), new Path { Fill = Brushes.Black, Data = new EllipseGeometry(new Point(5, 5), 5, 5) }, 24, 24, null);
      }

      public MetaDataset MetaDataset { get; private set; }

      public Series Series { get; private set; }

      public ChartCore ChartCore { get { return this.Series?.ChartCore; } }

      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);

         // Only the height follows the content; the width stays as the window sets it.
         this.SizeToContent = SizeToContent.Height;
      }

      private void window_Loaded(object sender, RoutedEventArgs e)
      {
         // The palette is set before ShowProperties, so the series color is assigned to a control
         // that already holds its colors.
         ctlColor.SetPalette(SeriesColorAssigner.GetPaletteColors());

         ShowProperties();
      }

      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         // Setting DialogResult closes the modal window and makes ShowDialog return true; when
         // validation fails the dialog stays open and the series is untouched.
         if (Apply())
            this.DialogResult = true;
      }

      private void ShowProperties()
      {
         this.SeriesStyle = Series.Style;

         // Known column names are offered only for a calculated dataset; otherwise no list is
         // given and only the series' current column name is passed as the selection.
         if (MetaDataset.IsCalculated(this.MetaDataset))
            cboColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.MetaDataset, this.Series.ColumnName), this.Series.ColumnName, false);
         else
            cboColumnName.LoadItemsFromStrings(null, this.Series.ColumnName, false);  // (ColumnNames don't exist)

         this.Aggregation = this.Series.Aggregation;
         this.Color = WpfColorMapper.ToWindowsColor(this.Series.Color);
         this.Size = this.Series.Size;
      }

      private bool Validate()
      {
         if (!this.cboColumnName.ValidateRequired("Column", null))
            return false;

         return true;
      }

      private bool Apply()
      {
         if (!Validate())
            return false;

         this.Series.Style = this.SeriesStyle;
         this.Series.ColumnName = this.ColumnName;
         this.Series.Aggregation = this.Aggregation;
         this.Series.Color = WpfColorMapper.ToColorContainer(this.Color);
         this.Series.Size = this.Size;

         return true;
      }

      private void ctlStyle_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Size applies to every style except Line, so the size label and buttons are hidden while
         // Line is selected.
         WpfUtil.SetVisibility(this.SeriesStyle != SeriesStyle.Line, tbSize, ctlSize);
      }

      public string ColumnName { get { return cboColumnName.SelectedValue; } }

      public SeriesStyle SeriesStyle { get { return (SeriesStyle)this.ctlStyle.SelectedIndex; } set { this.ctlStyle.SelectedIndex = (int)value; } }

      public SeriesAggregation Aggregation { get { return (SeriesAggregation)this.ctlAggregation.SelectedIndex; } set { this.ctlAggregation.SelectedIndex = (int)value; } }

      public Color Color { get { return this.ctlColor.GetSelectedColor(); } set { this.ctlColor.SetSelectedColor(value); } }

      public SeriesPlotSize Size { get { return (SeriesPlotSize)this.ctlSize.SelectedIndex; } set { this.ctlSize.SelectedIndex = (int)value; } }

      public static bool ShowDialog(Series series, MetaDataset metaDataset, Window owner)
      {
         var dialog = new ChartSeriesDialog() { Series = series, MetaDataset = metaDataset, Owner = owner };

         // A null result, as when the window is closed without OK, counts as cancelled.
         return dialog.ShowDialog() ?? false;
      }
   }
}
