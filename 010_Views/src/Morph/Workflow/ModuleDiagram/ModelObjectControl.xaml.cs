/*
 * Draws one model object as a named box on the module diagram, colours it by selection, dependency
 * direction and skipped state, and passes its context-menu and icon commands to the owning
 * diagram. Three cached texts are built from the object's name, the current zoom preset and the
 * canvas size: one is drawn, one is measured for fitting, and one only decides whether a tooltip
 * is needed. SetAppearance changes the brushes and clears the drawn text, and the canvas render
 * handler rebuilds it with the new Foreground. The parameterless constructor loads the brushes, so
 * the two-argument constructor must chain to it before it applies the appearance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;

namespace Morph.Workflow.ModuleDiagram
{
    internal partial class ModelObjectControl
    {
        const string FontName = "Segoe UI";
        bool hasAnalysisView;
        /// <summary>
        /// This text is wrapped and limited to the canvas size and is drawn; a null value means it
        /// is stale and must be rebuilt before drawing.
        /// </summary>
        FormattedText fmtText;
        /// <summary>
        /// This text has no width limit and is used only by GetFitWidth to measure the name.
        /// </summary>
        FormattedText fmtTextFit;
        bool isSelected;
        global::FlowDirection dependencyDirection;
        Brush bg;
        Brush bgInactive;
        Brush bgSkipped;
        Brush bgInbound;
        Brush bgOutbound;
        Brush fg;
        Brush fgSkipped;
        Brush fgDependency;
        /// <summary>
        /// Used until SetZoomLevel is called; it supplies both the box height and the font size.
        /// </summary>
        ZoomPreset zoomPreset = ZoomPreset.Medium;
        System.Windows.Media.Effects.Effect selectedBorderEffect;

        public ModelObjectControl()
        {
            InitializeComponent();
            InitializeAppearance();
        }

        /// <summary>
        /// Only a Table can show the result-table icon or have an analysis view; every other object
        /// gets neither.
        /// </summary>
        public ModelObjectControl(ModelObject modelObject, GroupControl groupControl)
            : this()
        {
            ModelObject = modelObject;
            GroupControl = groupControl;

            var table = ModelObject as Table;
            if (table != null)
            {
                ShowResultTableFlag = ModelObject.Module.IsResultTable(table);
                HasAnalysisView = !AnalysisView.IsNullOrEmpty(table.AnalysisView);
            }
            else
            {
                ShowResultTableFlag = false;
                HasAnalysisView = false;
            }

            SetAppearance();
        }

        /// <summary>
        /// Static, so all boxes share one tooltip: entering a box reopens it for that box's object,
        /// and leaving or pressing closes it.
        /// </summary>
        public static PopupToolTip ModelObjectToolTip { get; set; } = new PopupToolTip { Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse };
        public ModelObject ModelObject { get; private set; }
        public GroupControl GroupControl { get; private set; }

        public ModuleDiagramControl ModuleDiagram { get { return GroupControl.ModuleDiagram; } }

        void imgMaximize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ModuleDiagram.SwitchToMaximizedMode(ModelObject);
        }

        public double Left { get { return Canvas.GetLeft(this); } set { Canvas.SetLeft(this, value); } }
        public double Top { get { return Canvas.GetTop(this); } set { Canvas.SetTop(this, value); } }
        public double Bottom { get { return Top + Height; } }
        /// <summary>
        /// Splits the box width into equal slots, one per action, and returns the centre of the
        /// action's slot. For example, width 300 with 3 actions and index 1 gives 100 * 1 + 50 =
        /// 150. A non-table returns -1, and an action not in the list gets IndexOf -1, so the
        /// result is minus half a slot.
        /// </summary>
        public double GetActionLeft(ActionBase action)
        {
            var table = ModelObject as Table;
            if (table != null)
            {
                var nominalWidth = ActualWidth / table.Actions.Count;
                var actionIndex = table.Actions.IndexOf(action);
                return nominalWidth * actionIndex + (nominalWidth / 2);
            }
            return -1;
        }

        /// <summary>
        /// The flag has no field of its own; the result icon's visibility is the stored state, and
        /// GetFitWidth reads it back from there.
        /// </summary>
        bool ShowResultTableFlag
        {
            get { return imgResultTable.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, imgResultTable); }
        }
        public bool HasAnalysisView
        {
            get { return hasAnalysisView; }
            set
            {
                hasAnalysisView = value;
                imgMaximize.Source = hasAnalysisView
                    ? IconLibrary.GetImage("/Workflow/Resources/Maximize.png")
                    : IconLibrary.GetImage("/Workflow/Resources/NoAnalysis_16.png");
            }
        }
        /// <summary>
        /// Setting Height can also raise SizeChanged, which prepares the text again; the direct
        /// call covers the case where the height does not change.
        /// </summary>
        public void SetZoomLevel(ZoomLevel zoomLevel)
        {
            zoomPreset = ZoomPreset.FromZoomLevel(zoomLevel);
            Height = zoomPreset.BoxHeight;
            PrepareText();
        }
        void PrepareText()
        {
            // The 10 px reserve matches the 5 px left offset used when drawing and the 10 px
            // margin in GetFitWidth.
            var maxWidth = canvas.ActualWidth - 10;
            // This unbounded copy exists only to test for overflow, so the full name is offered as
            // a tooltip only when it would be clipped.
            var fmt = WpfUtil.FormatText(ModelObject.Name, FontName, zoomPreset.FontSize, false, Foreground);
            fmtText = WpfUtil.FormatText(ModelObject.Name, FontName, zoomPreset.FontSize, false, 
                false, maxWidth, canvas.ActualHeight, TextAlignment.Left, Foreground, true);
            // This copy is built with the normal foreground brush rather than the current
            // Foreground; the brush does not affect the measured width.
            fmtTextFit = WpfUtil.FormatText(ModelObject.Name, FontName, zoomPreset.FontSize, false, fg);
            if (fmt.Width > maxWidth)
                canvas.ToolTip = ModelObject.Name;
            else canvas.ToolTip = null;
        }

        void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PrepareText();
            canvas.InvalidateVisual();
        }

        void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            var dc = e.Object;
            // SetAppearance clears the cached text, so the first render after a colour change
            // rebuilds it with the new brush.
            if (fmtText == null) PrepareText();

            var x = (canvas.ActualWidth - fmtText.Width) / 2;
            var y = (canvas.ActualHeight - fmtText.Height) / 2;

            // Caps the centred position, so a name narrower than the canvas is in effect
            // left-aligned 5 px from the edge instead of centred.
            if (x > 5) x = 5;

            dc.DrawText(fmtText, new Point(x, y));
        }

        public double GetFitWidth()
        {
            if (fmtTextFit == null) PrepareText();

            // Adds 10 px of margin and, when the result icon is shown, 21 px for it. An 80 px name
            // on a flagged table gives 111.
            return fmtTextFit.Width + 10 + (ShowResultTableFlag ? 21 : 0);
        }

        /// <summary>
        /// Runs on each opening, so the enabled states and headers follow the diagram's current
        /// state. For non-tables the result and derive items are hidden.
        /// </summary>
        void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            WpfUtil.EnableControls(ModuleDiagram.CanMoveToGroup, mnuMove);
            WpfUtil.EnableControls(ModuleDiagram.CanRemoveObject, mnuRemove);

            mnuGoTo.Header = "Go to " + ModelObject.TypeName;

            var table = ModelObject as Table;
            if (table != null)
                mnuResult.Header = ModuleDiagram.Module.IsResultTable(table) ? "UnFlag as result table" : "Flag as result table";
            else WpfUtil.SetVisibility(false, mnuResult, mnuDerive);
        }

        void mnuMaximize_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.SwitchToMaximizedMode(ModelObject);
        }
        void mnuGoTo_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.NavigateToModelObject(ModelObject);
        }
        void mnuDeriveTable_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.DeriveTable(false, false);
        }
        void mnuDeriveTableInNewGroup_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.DeriveTable(true, false);
        }

        void mnuMove_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.MoveToGroup();
        }

        void mnuResult_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.ToggleResultTableFlag(ModelObject as Table);
        }
        void mnuRename_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.RenameObject(ModelObject);
        }
        void mnuRemove_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.RemoveObject();
        }

        /// <summary>
        /// Every assignment reapplies the appearance, even when the value is unchanged;
        /// DependencyDirection returns early in that case.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                SetAppearance();
            }
        }
        public global::FlowDirection DependencyDirection
        {
            get { return dependencyDirection; }
            set
            {
                if (dependencyDirection == value) return;
                dependencyDirection = value;
                SetAppearance();
            }
        }

        /// <summary>
        /// Closes the shared tooltip before any press is handled, so it does not stay over a drag
        /// or an open menu.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            ModelObjectToolTip.Close();
            base.OnPreviewMouseDown(e);
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            ModelObjectToolTip.Open(ModelObject);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            ModelObjectToolTip.Close();
            base.OnMouseLeave(e);
        }

        void InitializeAppearance()
        {
            // FindResource throws when a key is missing, so these resources must be reachable from
            // the control when it is constructed.
            bg = (Brush)FindResource("Background.SimpleLook.Normal");
            bgInactive = (Brush)FindResource("Background.SimpleLook.Inactive");
            bgSkipped = (Brush)FindResource("Background.SimpleLook.Skipped");
            bgInbound = (Brush)FindResource("Background.SimpleLook.Inbound");
            bgOutbound = (Brush)FindResource("Background.SimpleLook.Outbound");
            fg = (Brush)FindResource("Foreground.SimpleLook.Normal");
            fgSkipped = (Brush)FindResource("Foreground.SimpleLook.Skipped");
            fgDependency = (Brush)FindResource("Foreground.SimpleLook.Dependency");
            selectedBorderEffect = ControlFactory.GetDropShadow();
        }

        /// <summary>
        /// Priority order: selected, then inbound, then outbound, then skipped table, and finally
        /// the inactive look.
        /// </summary>
        void SetAppearance()
        {
            if (isSelected)
            {
                Background = bg;
                Foreground = fg;
            }
            else if (DependencyDirection == global::FlowDirection.Inbound)
            {
                Background = bgInbound;
                Foreground = fgDependency;
            }
            else if (DependencyDirection == global::FlowDirection.Outbound)
            {
                Background = bgOutbound;
                Foreground = fgDependency;
            }
            else
            {
                var table = ModelObject as Table;
                if (table != null && table.IsSkipped)
                {
                    Background = bgSkipped;
                    Foreground = fgSkipped;
                }
                else
                {
                    Background = bgInactive;
                    Foreground = fg;
                }
            }
            // The foreground brush is stored in the FormattedText itself, so the cached text must
            // be dropped and the canvas redrawn for the new colour to appear.
            fmtText = null;
            canvas.InvalidateVisual();

            // Only the selected box gets the drop shadow and the maximize icon.
            Effect = isSelected ? selectedBorderEffect : null;
            WpfUtil.SetVisibility(isSelected, imgMaximize);
        }

        /// <summary>
        /// Returns just the object's name wherever the control is turned into text.
        /// </summary>
        public override string ToString()
        {
            return ModelObject.Name;
        }
    }
}
