/*
 * A wizard page that edits one chart series: its plot style, source column, aggregation, color and
 * plot size. The constructor fills the selectors, and LoadFromSeries copies the series' current
 * values into them. RecordChanges logs each value that differs as an undo/redo entry.
 * ApplyToSeries then writes the control values back onto the same series object. RecordChanges
 * must run before ApplyToSeries, because once the values are applied nothing differs and nothing
 * would be logged. Commit queues a chart properties page as the next wizard step.
 */
namespace Editors
{
 using System;
 using System.Windows;
 using System.Windows.Controls;
 using System.Windows.Media;
 using System.Windows.Shapes;
 using Morph.CSContracts;
 using Morph.CSContracts.Charting;
 using Morph.CSContracts.Util;
 
 /// <summary>
 /// Interaction logic for SeriesStyleEditor.xaml
 /// </summary>
 internal sealed partial class SeriesStyleEditor: CategoryEditorBase
 {
  /// <summary>
  /// The series being edited, set once in the constructor. ApplyToSeries changes it in place, and
  /// GetDataObject returns the same object.
  /// </summary>
  private Morph.CSContracts.Charting.Series FPrevSeries;

  public SeriesStyleEditor(Morph.CSContracts.Charting.Series prevSeries) {
   this.InitializeComponent();
   FPrevSeries = prevSeries;
   // The four style options are added in a fixed order because GetStyle and SetStyle cast the
   // selected index directly to and from SeriesStyle. Each option's position must match the
   // numeric enum value it stands for.
   StyleSelector.SetComboboxOptions(ResourceLookup.Text(167744798), CommandContext.LoadIcon(ResourceLookup.Text(167745402)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, default(object));
   StyleSelector.SetComboboxOptions(ResourceLookup.Text(167744779), CommandContext.LoadIcon(ResourceLookup.Text(167745289)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, default(object));
   StyleSelector.SetComboboxOptions(ResourceLookup.Text(167744769), CommandContext.LoadIcon(ResourceLookup.Text(167745304)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, default(object));
   StyleSelector.SetComboboxOptions(ResourceLookup.Text(167744895), CommandContext.LoadIcon(ResourceLookup.Text(167745386)), default(System.Nullable<double>), default(System.Nullable<double>), true, System.Windows.Controls.Orientation.Vertical, default(object));
   // The position of each string is cast to SeriesAggregation by the Aggregation property, so the
   // order here is the enum order.
   AggregationSelector.SetStringOptions(new string[] {ResourceLookup.Text(167744884), ResourceLookup.Text(167720092), ResourceLookup.Text(167744866)});
   
   // Each ellipse is centred at (r, r) with radius r, so it starts at the origin. The three
   // previews are 2, 6 and 10 units wide for radii 1, 3 and 5.
   System.Windows.Shapes.Path defaultSizePath = new System.Windows.Shapes.Path() { Fill = System.Windows.Media.Brushes.Black, Data = new System.Windows.Media.EllipseGeometry(new System.Windows.Point(1.0, 1.0), 1.0, 1.0)};
   System.Windows.Shapes.Path regularSizePath = new System.Windows.Shapes.Path() { Fill = System.Windows.Media.Brushes.Black, Data = new System.Windows.Media.EllipseGeometry(new System.Windows.Point(3.0, 3.0), 3.0, 3.0)};
   System.Windows.Shapes.Path largeSizePath = new System.Windows.Shapes.Path() { Fill = System.Windows.Media.Brushes.Black, Data = new System.Windows.Media.EllipseGeometry(new System.Windows.Point(5.0, 5.0), 5.0, 5.0)};  
   
   // Each size preview gets a 24 by 24 cell. The three shapes are added in SeriesPlotSize order
   // because GetSize casts the selected index.
   SizeSelector.SetComboboxShapeOptions(ResourceLookup.Text(167744856), defaultSizePath, new System.Nullable<double>(24.0), new System.Nullable<double>(24.0), null);
   SizeSelector.SetComboboxShapeOptions(ResourceLookup.Text(167744852), regularSizePath, new System.Nullable<double>(24.0), new System.Nullable<double>(24.0), null);
   SizeSelector.SetComboboxShapeOptions(ResourceLookup.Text(167744839), largeSizePath, new System.Nullable<double>(24.0), new System.Nullable<double>(24.0), null);
   ColorPickerControl.AddCustomColor(CommandContext.RandomColor());
   // Seeds the picker's random-color setting from the shared custom colors.
   // ColorPickerControl_CustomColorChanged writes it back when it changes.
   ColorPickerControl.SetCustomColorRandom(CommandContext.ThisInstance().CustomColors.RandomColors());
   addFieldsToPage(LayoutGrid.Children);
  }
  
  public override object GetDataObject()
  {
    return FPrevSeries;
  }
  
  public override string GetTitle()
  {
    return ResourceLookup.Text(167744367);
  }
  
  public override string GetDescription()
  {
    return ResourceLookup.Text(167729320);
  }
  
  public override string MiniHelp
  {
    get{
        return ResourceLookup.Text(167746237);
        }
  }
  
  public override System.Windows.Media.ImageSource GetIcon()
  {
    // The icon follows the style currently selected in the control, not the style stored on the
    // series.
    return ImageHelper.GetIcon(GetStyle());
  }
  
  public override void LoadFromSeries()
  {
    // Setting the style first fires StyleSelector_SelectionChanged, which shows or hides the size
    // controls before the size is set below.
    SetStyle(FPrevSeries.Style);
    // Check for existence of a table
    if ((FPrevSeries.Chart.SourceTable != null)) {
      ColumnPicker.SetColumns(GridMath.GetColumnNames(FPrevSeries.Chart.SourceTable.Output, FPrevSeries.ColumnName), FPrevSeries.ColumnName, false);
    }
    else {
      // No table found. 
      ((ColumnSelector)(ColumnPicker)).SetColumns(null, FPrevSeries.ColumnName, false);
    }
    this.Aggregation = FPrevSeries.Aggregation;
    SetColor(FPrevSeries.Color);
    SetSize(FPrevSeries.Size);
  }
  
  public override void RecordChanges(ChangeLog diff)
  {
    // Binds the log to this series so the entries below are recorded against it. Only properties
    // whose control value differs from the stored value get an entry.
    diff.doWith(FPrevSeries);
    if ((GetStyle() != FPrevSeries.Style)) {
      diff.setRedoUndo(ResourceLookup.Text(167745032), FPrevSeries.Style, GetStyle());
    }
    if ((this.ColumnName != FPrevSeries.ColumnName)) {
      diff.setRedoUndo(ResourceLookup.Text(167709104), FPrevSeries.ColumnName, this.ColumnName);
    }
    if ((this.Aggregation != FPrevSeries.Aggregation)) {
      diff.setRedoUndo(ResourceLookup.Text(167733521), FPrevSeries.Aggregation, this.Aggregation);
    }
    if ((GetColor() != FPrevSeries.Color)) {
      diff.setRedoUndo(ResourceLookup.Text(167746200), FPrevSeries.Color, GetColor());
    }
    if ((GetSize() != FPrevSeries.Size)) {
      diff.setRedoUndo(ResourceLookup.Text(167746196), FPrevSeries.Size, GetSize());
    }
  }
  
  public override bool isValid()
  {
    // Validity depends only on the column picker having an acceptable value. The other selectors
    // always hold an index.
    return ColumnPicker.CheckFieldValue(ResourceLookup.Text(167709095), null);
  }
  
  public override void ApplyToSeries()
  {
    FPrevSeries.Style = GetStyle();
    FPrevSeries.ColumnName = this.ColumnName;
    FPrevSeries.Aggregation = this.Aggregation;
    FPrevSeries.Color = GetColor();
    FPrevSeries.Size = GetSize();
  }
  
  public override bool Commit()
  {
    // Always returns true after queueing the properties page, so this page never blocks the wizard
    // from moving on.
    WizardContainer().addPage(new ChartPropertiesPage());
    return true;
  }
  
  private void StyleSelector_SelectionChanged(object sender, System.EventArgs e)
  {
    // Validation is paused while the size controls change visibility and resumed afterwards.
    WizardContainer().pauseValidationCheck();
    System.Windows.Visibility visibility;
    // Every style except Pie shows the size label and selector. Pie collapses both.
    if ((GetStyle() != Morph.CSContracts.SeriesStyle.Pie))
    {
      visibility = System.Windows.Visibility.Visible;
    }
    else
    {
        visibility = System.Windows.Visibility.Collapsed;
    }
    Morph.CSContracts.Util.WpfUtil.SetVisibility(visibility == System.Windows.Visibility.Visible, new System.Windows.UIElement[] {
            SizeLabel,
            SizeSelector});
    WizardContainer().resumeValidationCheck();
  }
  
  private void ColorPickerControl_CustomColorChanged(object sender, System.EventArgs e)
  {
    // Mirrors the picker's random-color setting into the shared custom colors, so other editors
    // that read that shared setting pick it up.
    CommandContext.ThisInstance().CustomColors.setCustomColorRandom(ColorPickerControl.GetCustomColorRandom());
  }
  
  public string ColumnName
  {
    get{
        return ColumnPicker.SelectedValue;
        }
  }
  
  public Morph.CSContracts.SeriesStyle GetStyle()
  {
    // A plain cast with no range check, so the result is only a valid style while the options
    // match the enum.
    return ((Morph.CSContracts.SeriesStyle)(StyleSelector.GetSelectedIndex()));
  }
  
  public void SetStyle(Morph.CSContracts.SeriesStyle value)
  {
    StyleSelector.SetSelectedIndex((int)(value));
  }
  
  public Morph.CSContracts.SeriesAggregation Aggregation
  {
    get{
        return ((Morph.CSContracts.SeriesAggregation)(AggregationSelector.GetSelectedIndex()));
        }
    set{
        AggregationSelector.SetSelectedIndex((int)(value));
        }
  }
  
  public System.Windows.Media.Color GetColor()
  {
    return ColorPickerControl.GetSelectedColor();
  }
  
  public void SetColor(System.Windows.Media.Color value)
  {
    ColorPickerControl.SetSelectedColor(value);
  }
  
  public Morph.CSContracts.SeriesPlotSize GetSize()
  {
    return ((Morph.CSContracts.SeriesPlotSize)(SizeSelector.GetSelectedIndex()));
  }
  
  public void SetSize(Morph.CSContracts.SeriesPlotSize value)
  {
    SizeSelector.SetSelectedIndex((int)(value));
  }
 }
}
