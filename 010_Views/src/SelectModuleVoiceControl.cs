/*
 * Three small view classes. TableConnector2 draws an arrow path from one table control to another
 * on the source table's group canvas. TextParameterEditor edits a parameter's value through a text
 * box and writes each edit back. ModuleItem is a module toggle action whose description carries a
 * fixed label and the module's name.
 */
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Workflow;
using Morph.Workflow.ModuleDiagram;
using Views;

internal sealed class TableConnector2 : ArrowShapeBase
{
  private readonly TableControl _sourceTableControl;
  private readonly TableControl _targetTableControl;

  public TableConnector2(TableControl sourceTableControl, TableControl targetTableControl, SizeProfile sizeProfile)
    : base(sourceTableControl.GroupControl.canvas, sizeProfile, 1)
  {
    _sourceTableControl = sourceTableControl;
    _targetTableControl = targetTableControl;
  }

  #region public

  public TableControl GetFirstTable() => _sourceTableControl;

  public TableControl GetSecondTable() => _targetTableControl;

  /// <summary>
  /// Draws three line segments: from the middle of the source's right edge out by the gap, across
  /// to a point one gap before the target, then into the middle of the target's left edge, with an
  /// arrowhead at the end. Example: a source at Left 10, Top 20, sized 100x40, with gap 8, gives
  /// start (110, 40.5) and (118, 40.5). A target at Left 300, Top 60, height 30, gives (292, 75.5)
  /// and end (300, 75.5).
  /// </summary>
  public override void Render()
  {
    // Positions are truncated to whole numbers before use, while widths and heights are not.
    int sourceLeft = (int)GetFirstTable().Left;
    int sourceTop = (int)GetFirstTable().Top;
    int targetLeft = (int)GetSecondTable().Left;
    int targetTop = (int)GetSecondTable().Top;

    Point startPoint = new Point(sourceLeft + GetFirstTable().ActualWidth, sourceTop + GetFirstTable().ActualHeight / 2.0 + 0.5);
    Point middlePointFrom = new Point(startPoint.X + GetMetrics().GetGap(), startPoint.Y);
    Point middlePointTo = new Point(targetLeft - GetMetrics().GetGap(), targetTop + GetSecondTable().ActualHeight / 2.0 + 0.5);
    Point endPoint = new Point(targetLeft, middlePointTo.Y);

    PathFigure figure = new PathFigure() { StartPoint = startPoint };
    figure.Segments.Add(new LineSegment(middlePointFrom, true));
    figure.Segments.Add(new LineSegment(middlePointTo, true));
    figure.Segments.Add(new LineSegment(endPoint, true));

    PathGeometry g = new PathGeometry();
    g.Figures.Add(figure);
    g.Figures.Add(CreateLeftArrowhead(endPoint, GetMetrics()));

    // Replaces the geometry of the first path, so each call redraws the connector rather than
    // adding another shape.
    GetPaths()[0].Data = g;
  }

  #endregion public
}

internal sealed class ModuleItem : ModuleToggleAction
{
  public ModuleItem(Module value, int height)
    : base(value, height)
  {
  }

  /// <summary>
  /// Description is a fixed label followed by the module's name.
  /// </summary>
  public override string Description => $"Ausprägung: {module.Name}";
}

internal sealed class TextParameterEditor : ParameterEditorBase2
{
  private readonly FilePathTextBox sTextBox;
  private bool _isBinding;

  public TextParameterEditor()
  {
    FilePathTextBox textBox = new FilePathTextBox()
    {
      Height = 24,
      PlaceholderText = Localize(Loc.O_VALUE_NAME),
    };
    textBox.SetCheckExists(false);
    sTextBox = textBox;

    sTextBox.TextChanged += sFilterValueTextBox_TextChanged;

    BuildLayout(true, sTextBox);
  }

  /// <summary>
  /// Pushes the trimmed text into the bound parameter, then raises Changed even when no parameter
  /// is bound.
  /// </summary>
  private void sFilterValueTextBox_TextChanged(object sender, System.EventArgs e)
  {
    if (_isBinding)
    {
      return;
    }

    if (Parameter != null)
    {
      Parameter.Value = Value;
    }

    OnChanged(e);
  }

  public override ParameterBase Parameter
  {
    get => base.Parameter;
    set
    {
      // Assigning Value updates the text box. The resulting TextChanged is ignored while binding,
      // so the parameter is not written back or marked as changed.
      base.Parameter = value;
      if (base.Parameter != null)
      {
        _isBinding = true;
        try
        {
          Value = base.Parameter.Value;
        }
        finally
        {
          _isBinding = false;
        }
      }
    }
  }

  public override void OnHeaderChanged(string header)
  {
    sTextBox.SetReferencePath(header);
  }

  /// <summary>
  /// Reads back trimmed text, so leading and trailing spaces never reach the parameter.
  /// </summary>
  public override string Value
  {
    get => sTextBox.GetTrimmedText();
    set => sTextBox.SetPathText(value);
  }

  public override bool IsReadOnly
  {
    get => sTextBox.GetReadOnly();
    set => sTextBox.SetReadOnly(value);
  }

  public override void OnBrushChanged(Brush brush)
  {
    sTextBox.SetBackgroundBrush(brush);
  }
}
