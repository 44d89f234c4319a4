/*
 * Shows a model object as an item positioned on an owner canvas, drawing its name itself, opening
 * a shared context menu on hover and coloring itself from selection, trace state and the table's
 * skipped flag. Both constructors load brushes before anything else; the full constructor then
 * stores the model object and owner and applies the appearance. Menu commands are forwarded to the
 * owner's controller. The name is cached as FormattedText, rebuilt on size change and after each
 * appearance change, and drawn by OnNameLabelRender.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App
{
  internal sealed partial class TableItemView : UserControl
  {
    private SizeCalculator sizes = SizeCalculator.eon();
    private ModelObject model;
    private OwnerView owner;
    private bool isSelected = false;
    private ViewState state;
    /// <summary>
    /// nameText is clipped to the label and used for drawing; measureText is unclipped and used
    /// only to report the text width.
    /// </summary>
    private FormattedText nameText;
    private FormattedText measureText;
    /// <summary>
    /// One menu instance is shared by all items; hover reloads it with the hovered item's model
    /// object before opening.
    /// </summary>
    private static ObjectContextMenu contextMenu;
    private CancellationTokenSource hoverCancellation;
    private Brush selectedBrush;
    private Brush unselectedBrush;
    private Brush skippedBrush;
    private Brush traceProcessedBrush;
    private Brush traceBrush;
    private Brush headerBrush;
    private Brush bodyTextBrush;
    private Brush skippedTextBrush;
    private Effect selectedEffect;

    /// <summary>
    /// The menu opens at the mouse position rather than relative to the item.
    /// </summary>
    static TableItemView() => TableItemView.SetMenu(new ObjectContextMenu()
    {
      Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse
    });

    public TableItemView()
    {
      // Loading resources here ensures the brushes exist before the full constructor calls
      // UpdateAppearance.
      this.InitializeComponent();
      this.LoadResources();
    }

    public TableItemView(
      ModelObject _ModelObject,
      OwnerView _ActionViewer)
      : this()
    {
      this.ModelObject = _ModelObject;
      this.SetOwner(_ActionViewer);
      Morph.CSContracts.Table modelObject = this.ModelObject as Morph.CSContracts.Table;
      // The icon is shown only for a table that its module reports as a result table.
      this.SetIconVisible(modelObject != null && modelObject.Module.IsResultTable(modelObject));
      this.UpdateAppearance();
    }

    public ModelObject ModelObject
    {
      get => this.model;
      private set => this.model = value;
    }

    public OwnerView GetOwner() => this.owner;

    private void SetOwner(OwnerView _AV) => this.owner = _AV;

    public OwnerController GetController() => this.GetOwner().rpy();

    public double Left
    {
      get => Canvas.GetLeft((UIElement) this);
      set => Canvas.SetLeft((UIElement) this, value);
    }

    public double Top
    {
      get => Canvas.GetTop((UIElement) this);
      set => Canvas.SetTop((UIElement) this, value);
    }

    public double GetBottom() => this.Top + this.Height;

    public double GetActionCenter(Morph.CSContracts.Actions.ActionBase _Action)
    {
      Morph.CSContracts.Table modelObject = this.ModelObject as Morph.CSContracts.Table;
      if (modelObject != null)
      {
        // Example: width 100 with 4 actions gives slot 25; the first action has position 1, so
        // 12.5 + 1*75/4 = 31.25, and the last has position 4, giving 87.5. An action not in the
        // list has position 0 and gets 12.5.
        double slotWidth = this.ActualWidth / (double) modelObject.Actions.Count;
        int position = modelObject.Actions.IndexOf(_Action) + 1;
        int actions = modelObject.Actions.Count;
        double num = (double) position * (this.ActualWidth - slotWidth) / (double) actions;
        return slotWidth / 2.0 + num;
      }
      // -1 is returned for any model object that is not a table.
      return -1.0;
    }

    private bool IsIconVisible() => this.iconImage.Visibility == Visibility.Visible;

    private void SetIconVisible(bool bIsValueField)
    {
      WpfUtil.SetVisibility(bIsValueField, this.iconImage);
    }

    public void ApplySizing(ItemSource _iod)
    {
      // Replaces the size calculator, then derives the height and font size from it, so the cached
      // texts are rebuilt at the new size.
      this.sizes = SizeCalculator.eop(_iod);
      this.Height = (double) this.sizes.enl();
      this.UpdateText();
    }

    private void UpdateText()
    {
      // 10 units of padding are reserved; a 110-wide label leaves 100 for the name.
      double num = this.nameLabel.ActualWidth - 10.0;
      FormattedText formattedText1 = WpfUtil.FormatText(this.ModelObject.Name, "Arial", this.sizes.enj(), false, this.Foreground);
      this.nameText = WpfUtil.FormatText(this.ModelObject.Name, "Arial", this.sizes.enj(), false, num, this.nameLabel.ActualHeight, TextAlignment.Left, this.Foreground, true);
      this.measureText = WpfUtil.FormatText(this.ModelObject.Name, "Arial", this.sizes.enj(), false, this.headerBrush);
      // The tooltip carries the full name only when the unclipped text is wider than the available
      // space, e.g. a 130-wide name in a 100-wide space.
      if (formattedText1.Width > num)
        this.nameLabel.ToolTip = (object) this.ModelObject.Name;
      else
        this.nameLabel.ToolTip = (object) null;
    }

    private void OnNameLabelRender(object sender, ObjectEventArgs e)
    {
      DrawingContext flagment = (DrawingContext) e.Object;
      // Built lazily because UpdateAppearance clears nameText and rendering can happen before any
      // size change.
      if (this.nameText == null)
        this.UpdateText();
      double x = (this.nameLabel.ActualWidth - this.nameText.Width) / 2.0;
      double y = (this.nameLabel.ActualHeight - this.nameText.Height) / 2.0;
      // Text is centered but its left offset is capped at 5, so a 60-wide name in a 200-wide label
      // starts at 5, not 70, while text wider than the label gets a negative offset.
      if (x > 5.0)
        x = 5.0;
      flagment.DrawText(this.nameText, new Point(x, y));
    }

    public double GetTextWidth()
    {
      if (this.measureText == null)
        this.UpdateText();
      // Adds the same 10-unit padding as UpdateText plus 21 for the icon when it is visible.
      return this.measureText.Width + 10.0 + (this.IsIconVisible() ? 21.0 : 0.0);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.UpdateText();
      this.nameLabel.InvalidateVisual();
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
      WpfUtil.EnableControls(this.GetController().muo(), this.runItem);
      WpfUtil.EnableControls(this.GetController().mup(), this.pasteItem);
      this.addItem.Header = this.ModelObject is Morph.CSContracts.Table ? (object) "Edit Step Name" : (object) "Edit Control Point Name";
      Morph.CSContracts.Table modelObject = this.ModelObject as Morph.CSContracts.Table;
      if (modelObject != null)
        this.resultItem.Header = (object) (this.GetController().msy().IsResultTable(modelObject) ? Morph.Client.Resources.Strings.MorphDoc_ctstrp_set_as_control_point : Morph.Client.Resources.Strings.MorphDoc_ctstrp_set_as_result);
      else
        WpfUtil.SetVisibility(false, this.resultItem, this.tableOnlyItem);
    }

    private void OnOpenItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().mty(this.ModelObject);
    }

    private void OnAddItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().mtw(this.ModelObject);
    }

    private void OnDeleteItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().mur(false, false);
    }

    private void OnForceDeleteItemClick(object sender, RoutedEventArgs e)
    {
      // Differs from OnDeleteItemClick only in the first argument passed to mur.
      this.GetController().mur(true, false);
    }

    private void OnRunItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().mus();
    }

    private void OnResultItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().mux(this.ModelObject as Morph.CSContracts.Table);
    }

    private void OnCopyItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().muu(this.ModelObject);
    }

    private void OnPasteItemClick(object sender, RoutedEventArgs e)
    {
      this.GetController().muv();
    }

    public bool IsSelected
    {
      get => this.isSelected;
      set
      {
        this.isSelected = value;
        this.UpdateAppearance();
      }
    }

    public ViewState GetState() => this.state;

    public void SetState(ViewState _State)
    {
      // Returning on an unchanged state avoids a redundant appearance update and redraw.
      if (this.state == _State)
        return;
      this.state = _State;
      this.UpdateAppearance();
    }

    public static ObjectContextMenu GetMenu() => TableItemView.contextMenu;

    public static void SetMenu(ObjectContextMenu menu) => TableItemView.contextMenu = menu;

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // Cancels a pending hover-open and closes the shared menu so a click is not covered by the
      // hover menu.
      this.hoverCancellation?.Cancel();
      if (TableItemView.GetMenu().IsOpen)
        TableItemView.GetMenu().IsOpen = false;
      base.OnPreviewMouseLeftButtonDown(e);
    }

    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
      this.hoverCancellation?.Cancel();
      if (TableItemView.GetMenu().IsOpen)
        TableItemView.GetMenu().IsOpen = false;
      base.OnPreviewMouseRightButtonDown(e);
    }

    protected override async void OnMouseEnter(MouseEventArgs e)
    {
      // Each entry creates a new token source, which the mouse-down handlers and OnMouseLeave
      // cancel.
      this.hoverCancellation = new CancellationTokenSource();
      try
      {
        // The menu opens only if the pointer stays 250 ms; cancellation throws
        // OperationCanceledException, which is swallowed below.
        await Task.Delay(250, this.hoverCancellation.Token);
        if (!this.hoverCancellation.Token.IsCancellationRequested)
        {
          TableItemView.GetMenu().fnk(this.ModelObject);
          TableItemView.GetMenu().IsOpen = true;
        }
      }
      catch (OperationCanceledException)
      {
      }
      // Base handling runs after the delay or its cancellation, not at the moment of entry.
      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      this.hoverCancellation?.Cancel();
      // The menu is closed unconditionally, including when it was opened by another item.
      TableItemView.GetMenu().IsOpen = false;
      base.OnMouseLeave(e);
    }

    private void LoadResources()
    {
      // FindResource throws when a key cannot be found, so each of these keys must be defined
      // where this control can reach it.
      this.selectedBrush = (Brush) this.FindResource((object) "ActionProcessorSelected");
      this.unselectedBrush = (Brush) this.FindResource((object) "ActionProcessorUnselected");
      this.skippedBrush = (Brush) this.FindResource((object) "ActionProcessorSkipped");
      this.traceProcessedBrush = (Brush) this.FindResource((object) "GroupTraceSelectedProcessedColor");
      this.traceBrush = (Brush) this.FindResource((object) "GroupTraceSelectedColor");
      this.headerBrush = (Brush) this.FindResource((object) "ActionHeader");
      this.bodyTextBrush = (Brush) this.FindResource((object) "ActionBodyText");
      this.skippedTextBrush = (Brush) this.FindResource((object) "ActionProcessorSkippedText");
      this.selectedEffect = EffectFactory.bea();
    }

    private void UpdateAppearance()
    {
      // Priority is selection, then TracedProcessed, then Traced, then a skipped table, then the
      // default colors.
      if (this.isSelected)
      {
        this.Background = this.selectedBrush;
        this.Foreground = this.headerBrush;
      }
      else
      {
        if (this.GetState() == ViewState.TracedProcessed)
        {
          this.Background = this.traceProcessedBrush;
          this.Foreground = this.bodyTextBrush;
        }
        else if (this.GetState() == ViewState.Traced)
        {
          this.Background = this.traceBrush;
          this.Foreground = this.bodyTextBrush;
        }
        else
        {
          if (this.ModelObject is Morph.CSContracts.Table modelObject && modelObject.IsSkipped)
          {
            this.Background = this.skippedBrush;
            this.Foreground = this.skippedTextBrush;
          }
          else
          {
            this.Background = this.unselectedBrush;
            this.Foreground = this.headerBrush;
          }
        }
      }
      // The cached name text holds the Foreground brush it was built with, so clearing it makes
      // the next render rebuild it in the new color.
      this.nameText = (FormattedText) null;
      this.nameLabel.InvalidateVisual();
      // The shadow-style effect is applied only while selected and removed otherwise.
      this.Effect = this.isSelected ? this.selectedEffect : (Effect) null;
    }

    /// <summary>
    /// Returns the model object's name as the item's text form.
    /// </summary>
    public override string ToString() => this.ModelObject.Name;
  }
}
