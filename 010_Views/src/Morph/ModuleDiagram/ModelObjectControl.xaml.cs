/*
 * Draws one model object as a box on a module diagram, inside a group control, and forwards its
 * context-menu commands to the owning ModuleDiagramControl. The name text is built as
 * FormattedText for the current zoom preset and cached. It is rebuilt lazily when the canvas
 * renders, when the size changes, or after SetAppearance clears it. Selection, dependency
 * direction and a table's skipped state choose the brushes, and selection also adds a border
 * effect. All instances share one static tooltip, shown on mouse enter and hidden on leave or
 * press.
 */
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Morph.ModuleDiagram
{
    internal partial class ModelObjectControl : UserControl, IComponentConnector
    {
        public ModelObjectControl()
        {
            InitializeComponent();

            // Brushes are fetched only after InitializeComponent, so resources declared in the
            // control's markup can be found.
            InitializeAppearance();
        }

        public ModelObjectControl(ModelObject modelObject, GroupControl groupControl) : this()
        {
            ModelObject = modelObject;
            GroupControl = groupControl;

            var table = ModelObject as Table;
            // The result-table icon is visible only for a Table that its module reports as a
            // result table.
            ShowResultTableFlag = (table != null) && table.Module.IsResultTable(table);

            // Runs after ModelObject is assigned, because the skipped-table branch of
            // SetAppearance reads it.
            SetAppearance();
        }

        const string FontName = "Segoe UI";


        /// <summary>
        /// A single tooltip is shared by every instance and follows the mouse.
        /// </summary>
        public static ObjectToolTip ModelObjectToolTip { get; set; } = new ObjectToolTip() { Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse };


        /// <summary>
        /// Supplies both the control height and the font size until SetZoomLevel replaces it.
        /// </summary>
        ZoomPreset _zoomPreset = ZoomPreset.GetDefault();


        public ModelObject ModelObject { get; private set; }


        public GroupControl GroupControl { get; private set; }


        public ModuleDiagramControl ModuleDiagram { get { return GroupControl.ModuleDiagram; } }


        public double Left
        {
            get { return (double)Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double Top
        {
            get { return (double)Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        /// <summary>
        /// Uses Height, which SetZoomLevel sets from the preset, not ActualHeight.
        /// </summary>
        public double Bottom
        {
            get { return Top + Height; }
        }


        /// <summary>
        /// Splits ActualWidth evenly among the table's actions and returns the centre of the
        /// action's slot. For example, width 200 with 4 actions and index 2 gives 50*2+25 = 125.
        /// Non-table objects return -1, and an action missing from the list gets index -1, giving a
        /// negative value.
        /// </summary>
        public double GetActionLeft(Morph.CSContracts.Actions.ActionBase action)
        {
            var table = ModelObject as Table;

            if (table != null)
            {
                var actionWidth = ActualWidth / table.Actions.Count;
                var actionNo = table.Actions.IndexOf(action);
                return (actionWidth * actionNo) + (actionWidth / 2);
            }

            return -1;
        }

        /// <summary>
        /// No separate field holds this flag; the icon's visibility is the stored state.
        /// </summary>
        bool ShowResultTableFlag
        {
            get { return imgResultTable.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, imgResultTable); }
        }


        public void SetZoomLevel(ZoomLevel zoomLevel)
        {
            // A zoom change resizes the control and rebuilds the text at the preset's font size.
            _zoomPreset = ZoomPreset.FromZoomLevel(zoomLevel);
            Height = ((double)_zoomPreset.GetHeight());
            PrepareText();
        }

        void PrepareText()
        {
            // Leaves a 10-pixel margin within the inner canvas.
            var maxWidth = canvas.ActualWidth - 10;

            // Measures the full untrimmed name, only to decide whether it overflows the available
            // width.
            var trimmedText = WpfUtil.FormatText(ModelObject.Name, FontName, _zoomPreset.GetFontSize(), false, Foreground);
            var checkWidth = trimmedText.Width > maxWidth;


            // This is the copy that is drawn, constrained to the canvas width and height.
            _fmtText = WpfUtil.FormatText(ModelObject.Name, FontName, _zoomPreset.GetFontSize(), false, false,
                maxWidth, canvas.ActualHeight,
                TextAlignment.Left, Foreground, true);

            // The unconstrained copy measures the name's natural width for GetFitWidth; it always
            // uses the normal foreground brush.
            _fmtTextFit = WpfUtil.FormatText(ModelObject.Name, FontName, _zoomPreset.GetFontSize(), false, _fg);


            // The tooltip shows the full name only when it does not fit.
            if (checkWidth)
                canvas.ToolTip = ModelObject.Name;
            else
                canvas.ToolTip = null;
        }

        void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PrepareText();
            canvas.InvalidateVisual();
        }


        void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            var _drawingContext = e.Object;

            // The text is null after SetAppearance, so it is rebuilt here with the current
            // Foreground.
            if (_fmtText == null)
            {
                PrepareText();
            }


            // Centres the text, then caps the left offset at 5. With canvas 100 and text 40, the
            // centred 30 becomes 5, so short names sit left-aligned. Text 95 wide keeps 2.5.
            var left = (canvas.ActualWidth - _fmtText.Width) / 2;
            var top = (canvas.ActualHeight - _fmtText.Height) / 2;

            if (left > 5)
                left = 5;


            // Draw text
            _drawingContext.DrawText(_fmtText, new Point(left, top));
        }


        FormattedText _fmtText;
        FormattedText _fmtTextFit;


        public double GetFitWidth()
        {
            if (_fmtTextFit == null)
            {
                PrepareText();
            }


            // Natural name width plus the 10-pixel margin, plus 21 when the result icon shows. For
            // example, 80 gives 111 for a result table.
            return _fmtTextFit.Width + 10 + (ShowResultTableFlag ? 21 : 0);
        }



        void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Move and Remove are enabled from the diagram's current state each time the menu
            // opens.
            WpfUtil.EnableControls(ModuleDiagram.CanMoveToGroup, mnuMove);

            WpfUtil.EnableControls(ModuleDiagram.CanRemoveObject, mnuRemove);

            mnuGoTo.Header = "Go to " + ModelObject.TypeName;


            var table = ModelObject as Table;

            if (table != null)
            {
                // The header reflects the module's current result flag, so one item both marks and
                // unmarks.
                mnuResult.Header = (ModuleDiagram.Module.IsResultTable(table)) ? "Mark Not As Result" : "Mark As Result";
            }
            else
            {
                // Result and derive commands apply only to tables.
                WpfUtil.SetVisibility(false, mnuResult, mnuDerive);
            }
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
            // Like Move and Remove, derive passes no model object; the diagram chooses the target
            // itself.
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
            // Yields null for non-tables, but this item is hidden for them.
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




        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Every assignment reapplies the appearance, even if the value is unchanged.
                _isSelected = value;
                SetAppearance();
            }
        }



        DependencyDirection _dependencyDirection;
        public DependencyDirection DependencyDirection
        {
            get { return _dependencyDirection; }
            set
            {
                // An unchanged direction is ignored, which avoids a redundant repaint.
                if (_dependencyDirection == value) return;

                _dependencyDirection = value;
                SetAppearance();
            }
        }



        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Hides the shared tooltip before the press is handled further.
            ModelObjectToolTip.HideToolTip();

            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            ModelObjectToolTip.ShowToolTip(ModelObject);

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            ModelObjectToolTip.HideToolTip();

            base.OnMouseLeave(e);
        }


        void InitializeAppearance()
        {
            // FindResource throws if any key is missing, so all eight brushes must exist in
            // reachable resources.
            _bg = (Brush)FindResource("bg");
            _bgInactive = (Brush)FindResource("bgInactive");
            _bgSkipped = (Brush)FindResource("bgSkipped");
            _bgInbound = (Brush)FindResource("bgInbound");
            _bgOutbound = (Brush)FindResource("bgOutbound");
            _fg = (Brush)FindResource("fg");
            _fgSkipped = (Brush)FindResource("fgSkipped");
            _fgDependency = (Brush)FindResource("fgDependency");
            _selectedBorderEffect = ControlFactory.CreateSelectedBorderEffect();
        }


        Brush _bg, _bgInactive, _bgSkipped, _bgInbound, _bgOutbound;
        Brush _fg, _fgSkipped, _fgDependency;
        Effect _selectedBorderEffect;

        /// <summary>
        /// Priority runs: selected, then inbound, then outbound, then skipped table, then the
        /// inactive default.
        /// </summary>
        void SetAppearance()
        {
            if (IsSelected)
            {
                Background = _bg;
                Foreground = _fg;
            }
            else if (DependencyDirection == DependencyDirection.dependencyInbound)
            {
                Background = _bgInbound;
                Foreground = _fgDependency;
            }
            else if (DependencyDirection == DependencyDirection.dependencyOutbound)
            {
                Background = _bgOutbound;
                Foreground = _fgDependency;
            }
            else
            {
                var table = ModelObject as Morph.CSContracts.Table;

                if (table != null && table.IsSkipped)
                {
                    Background = _bgSkipped;
                    Foreground = _fgSkipped;
                }
                else
                {
                    Background = _bgInactive;
                    Foreground = _fg;
                }
            }

            // Cached text keeps its old brush, so it is dropped and the render handler rebuilds it
            // with the new Foreground.
            _fmtText = null;
            canvas.InvalidateVisual();

            // Only the selected state gets the border effect.
            Effect = IsSelected ? _selectedBorderEffect : null;
        }




        public override string ToString()
        {
            return ModelObject.Name;
        }
    }
}
