/*
 * Draws one table of a module as a box on the diagram canvas and passes its context-menu and
 * maximize-button commands to the owning ModuleDiagramControl, which it reaches through its group
 * control. The two-argument constructor stores the table and group, sets the result-flag image and
 * the maximize icon, then computes colours. The Loaded handler registers commands, the Unloaded
 * handler clears them, and every menu opening queries again which commands are enabled. The table
 * name is formatted into cached FormattedText objects. Those caches are dropped or rebuilt when
 * appearance, size or zoom changes, and the canvas render handler draws from them. All instances
 * share one static summary tooltip, which each control points at its table on mouse enter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.Wpf.Common.Utils;

using AC = Morph.CSContracts.Actions;

namespace Morph.Workflow.ModuleDiagram
{
    internal partial class TableControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Font family used for all three texts built in PrepareText.
        /// </summary>
        private const string FontName = "Segoe UI";

        /// <summary>
        /// These names register menu items with CommandManager and are matched again in the
        /// can-execute and executed switches, so the two must stay identical.
        /// </summary>
        public const string GoToCommandName = "GoTo";
        public const string MaximizeCommandName = "Maximize";
        public const string DeriveTableCommandName = "DeriveTable";
        public const string DeriveTableInNewGroupCommandName = "DeriveTableInNewGroup";
        public const string MoveCommandName = "Move";
        public const string ResultCommandName = "Result";
        public const string RenameCommandName = "Rename";
        public const string RemoveCommandName = "Remove";

        #endregion Constants

        #region Constructors

        public TableControl()
        {
            // InitializeAppearance runs here, so the brushes exist before any SetAppearance call
            // reads them.
            InitializeComponent();
            InitializeAppearance();
        }

        public TableControl(Morph.CSContracts.Table table, GroupControl groupControl)
            : this()
        {
            // Table must be assigned before SetAppearance, which reads Table.IsSkipped when the
            // control is neither selected nor a dependency.
            Table = table;
            GroupControl = groupControl;

            // The flag image is visible only while the module marks this table as its result
            // table; GetFitWidth adds room for it.
            ShowResultTableFlag = table.Module.IsResultTable(table);
            // Through the HasAnalysisView setter, this chooses between the analysis and maximize
            // icons.
            HasAnalysisView = !AnalysisView.IsNullOrEmpty(table.AnalysisView);
            SetAppearance();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the table tool tip.
        /// </summary>
        /// <value>The table tool tip.</value>
        public static TableSummaryControl TableToolTip { get; set; } = new() { Placement = PlacementMode.Mouse };

        /// <summary>
        /// Gets or sets the table.
        /// </summary>
        /// <value>The table.</value>
        public Morph.CSContracts.Table Table { get; private set; }

        /// <summary>
        /// Gets or sets the group control.
        /// </summary>
        /// <value>The group control.</value>
        public GroupControl GroupControl { get; private set; }

        /// <summary>
        /// Gets the module diagram.
        /// </summary>
        /// <value>The module diagram.</value>
        public ModuleDiagramControl ModuleDiagram
        {
            get { return GroupControl.ModuleDiagram; }
        }

        /// <summary>
        /// One manager per control ties each command name to its menu item and, for Maximize, to
        /// the maximize image as well.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Handles the Loaded event of the control control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // InitializeCommands begins with Reset, so loading the control again after an unload
            // registers from a fresh state.
            InitializeCommands();
        }

        /// <summary>
        /// Handles the Unloaded event of the control control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops the registrations made on load; the next Loaded event registers them again.
            CommandManager.Clear3();
        }

        /// <summary>
        /// Handles the Opened event of the contextMenu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The result flag and the diagram's move/remove state can change after load, so
            // enablement and the result menu header are refreshed just before the menu shows.
            UpdateCommands();
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>The left.</value>
        public double Left
        {
            // Left and Top are Canvas attached properties and only place the control when its
            // parent is a Canvas.
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>The top.</value>
        public double Top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        /// <summary>
        /// Gets the bottom.
        /// </summary>
        /// <value>The bottom.</value>
        public double Bottom
        {
            // Uses Height rather than ActualHeight; SetZoomLevel sets Height from the size
            // profile.
            get { return Top + Height; }
        }

        /// <summary>
        /// Gets the left of the action in pixels relative to the whole diagram.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>
        /// The left of the action.
        /// </returns>
        public double GetActionLeft(AC.ActionBase action)
        {
            // Computed from this control's ActualWidth alone. Example: width 200 with 4 actions
            // gives slots of 50, so the action at index 2 returns 125, the centre of its slot.
            double w = ActualWidth / Table.Actions.Count;
            int n = Table.Actions.IndexOf(action);

            return w * n + w / 2;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show result table flag.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if to show result table flag; otherwise, <c>false</c>.
        /// </value>
        private bool ShowResultTableFlag
        {
            // The image's visibility is the only storage for this flag; there is no backing field.
            get { return imgResultTable.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, imgResultTable); }
        }

        /// <summary>
        /// Initializes commands.
        /// </summary>
        private void InitializeCommands()
        {
            CommandManager.Reset();

            CommandManager.Register(GoToCommandName, mnuGoTo, null);
            // Maximize is bound to both the menu item and the image, so either one triggers it.
            CommandManager.Register(MaximizeCommandName, new UIElement[] { mnuMaximize, imgMaximize });
            CommandManager.Register(DeriveTableCommandName, mnuDeriveTable, null);
            CommandManager.Register(DeriveTableInNewGroupCommandName, mnuDeriveTableInNewGroup, null);
            CommandManager.Register(MoveCommandName, mnuMove, null);
            CommandManager.Register(ResultCommandName, mnuResult, null);
            CommandManager.Register(RenameCommandName, mnuRename, null);
            CommandManager.Register(RemoveCommandName, mnuRemove, null);

            CommandManager.SetHostElement(this);

            // The can-execute handler decides enablement; the executed handler performs the
            // diagram action.
            CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

            // Runs once here so enablement is correct before the menu is first opened.
            UpdateCommands();
        }

        /// <summary>
        /// Updates the commands.
        /// </summary>
        public void UpdateCommands()
        {
            CommandManager.RequestAll();

            // The header is read again from the module each time, so it flips between the flag and
            // unflag text after ToggleResultTableFlag.
            mnuResult.Header = ModuleDiagram.Module.IsResultTable(Table) ? Properties.Resources.UnflagResultTableCommand : Properties.Resources.FlagResultTableCommand;
        }

        /// <summary>
        /// Handles the can-execute request of the commandManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="StatusEventArgs"/> instance containing the event data.</param>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            // Only Move and Remove depend on diagram state; every other command is always enabled.
            switch (e.GetMessage())
            {
                case MoveCommandName:
                    e.SetIsHandled(ModuleDiagram.CanMoveToGroup);
                    break;
                case RemoveCommandName:
                    e.SetIsHandled(ModuleDiagram.CanRemoveTable);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// Handles the executed command of the commandManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NamedValueEventArgs"/> instance containing event data.</param>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case GoToCommandName:
                    ModuleDiagram.NavigateToTable(Table);
                    break;
                case MaximizeCommandName:
                    ModuleDiagram.SwitchToMaximizedMode(Table);
                    break;
                case DeriveTableCommandName:
                    // The two derive commands differ only in the first argument, which is true for
                    // the new-group variant.
                    ModuleDiagram.DeriveTable(false, false);
                    break;
                case DeriveTableInNewGroupCommandName:
                    ModuleDiagram.DeriveTable(true, false);
                    break;
                case MoveCommandName:
                    // With more than one group the table can go to an existing group; with a
                    // single group the only choice is a new one.
                    if (Table.Module.Groups.Count > 1)
                        ModuleDiagram.MoveToGroup();
                    else
                        ModuleDiagram.MoveToNewGroup();
                    break;
                case ResultCommandName:
                    ModuleDiagram.ToggleResultTableFlag(Table);
                    break;
                case RenameCommandName:
                    ModuleDiagram.RenameTable(Table);
                    break;
                case RemoveCommandName:
                    ModuleDiagram.RemoveTable();
                    break;
            }
        }

        public bool HasAnalysisView
        {
            get { return _hasAnalysisView; }
            set
            {
                _hasAnalysisView = value;
                // The icon is swapped at once; the image itself is only visible while the control
                // is selected.
                imgMaximize.Source = _hasAnalysisView
                    ? ResourceLoader.GetImage("Analysis")
                    : ResourceLoader.GetImage("Maximize");
            }
        }

        public void SetZoomLevel(DiagramDetail zoomLevel)
        {
            // The zoom level picks a size profile. Its unit sets the control height and its span
            // sets the font size, so the text is formatted again.
            _zoomPreset = SizeProfile.GetProfile(zoomLevel);
            Height = _zoomPreset.GetUnit();

            PrepareText();
        }

        private void PrepareText()
        {
            // Reserves 10 px of horizontal padding, which matches the 5 px left offset that
            // canvas_Render clamps to.
            double w = canvas.ActualWidth - 10;

            // Three texts serve three purposes. The unbounded one is only measured, to decide on
            // the tooltip. _fmtText is limited to the canvas box and is the one drawn. _fmtTextFit
            // uses the fixed _fg brush and feeds GetFitWidth.
            var fmtMeasureText = WpfUtil.FormatText(Table.Name, FontName, _zoomPreset.GetSpan(), false, Foreground);
            _fmtText = WpfUtil.FormatText(Table.Name, FontName, _zoomPreset.GetSpan(), false, false, w, canvas.ActualHeight, TextAlignment.Left, Foreground, true);
            _fmtTextFit = WpfUtil.FormatText(Table.Name, FontName, _zoomPreset.GetSpan(), false, _fg);

            // Shows the full name as a tooltip only when it does not fit. Example: canvas width
            // 110 gives w 100, so a name measuring 130 gets a tooltip.
            if (fmtMeasureText.Width > w)
                canvas.ToolTip = Table.Name;
            else
                canvas.ToolTip = null;
        }

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The drawing width depends on canvas width, so resizing must rebuild the text and
            // repaint.
            PrepareText();
            canvas.InvalidateVisual();
        }

        private void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            DrawingContext dc = e.Object;

            // SetAppearance nulls _fmtText after a foreground change, and it is rebuilt lazily
            // here at the next render.
            if (_fmtText == null)
                PrepareText();

            // Centres vertically, but horizontally x is capped at 5. Example: canvas 200 and text
            // 60 would centre at 70, so the text is left-aligned at 5 instead.
            double x = (canvas.ActualWidth - _fmtText.Width) / 2;
            double y = (canvas.ActualHeight - _fmtText.Height) / 2;
            if (x > 5)
                x = 5;

            dc.DrawText(_fmtText, new Point(x, y));
        }

        public double GetFitWidth()
        {
            if (_fmtTextFit == null)
                PrepareText();

            // Example: a text width of 80 gives 90, or 111 when the result flag image is shown.
            return _fmtTextFit.Width + 10 + (ShowResultTableFlag ? 21 : 0);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Unlike DependencyDirection, every set repaints, even when the value is
                // unchanged.
                _isSelected = value;
                SetAppearance();
            }
        }

        public DependencyFlow DependencyDirection
        {
            get { return _dependencyDirection; }
            set
            {
                // Skips the re-colour and repaint when the direction is unchanged.
                if (_dependencyDirection == value)
                    return;

                _dependencyDirection = value;
                SetAppearance();
            }
        }

        #endregion Methods

        #region Mouse

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // The tooltip is shared by all tables, so a click or leave hides it wherever it is
            // showing.
            TableToolTip.Hide();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Points the shared tooltip at this table when the mouse enters.
            TableToolTip.SetTableDeferred(Table);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            TableToolTip.Hide();
            base.OnMouseLeave(e);
        }

        #endregion Mouse

        #region Appearance

        private void InitializeAppearance()
        {
            // Brushes are looked up once from resources; FindResource throws if a key is missing.
            _bg = (Brush)FindResource("TableControl.Background");
            _bgInactive = (Brush)FindResource("TableControl.Background.Inactive");
            _bgSkipped = (Brush)FindResource("TableControl.Background.Skipped");
            _bgInbound = (Brush)FindResource("TableControl.Background.Inbound");
            _bgOutbound = (Brush)FindResource("TableControl.Background.Outbound");
            _fg = (Brush)FindResource("TableControl.Foreground");
            _fgSkipped = (Brush)FindResource("TableControl.Foreground.Skipped");
            _fgDependency = (Brush)FindResource("TableControl.Foreground.Dependency");
            // The selection effect is created once and reused on every selection.
            _selectedBorderEffect = ControlFactory.CreateSelectedEffect(2, 1);
        }

        private void SetAppearance()
        {
            // Precedence is selection first, then inbound, then outbound dependency, then skipped
            // versus normal.
            if (_isSelected)
            {
                Background = _bg;
                Foreground = _fg;
            }
            else if (DependencyDirection == DependencyFlow.Inbound)
            {
                Background = _bgInbound;
                Foreground = _fgDependency;
            }
            else if (DependencyDirection == DependencyFlow.Outbound)
            {
                Background = _bgOutbound;
                Foreground = _fgDependency;
            }
            else
            {
                if (Table.IsSkipped)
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

            // The cached text embeds the old Foreground brush, so it is dropped here and rebuilt
            // on the next render.
            _fmtText = null;
            canvas.InvalidateVisual();

            Effect = _isSelected ? _selectedBorderEffect : null;

            // The maximize image is shown only while the table is selected.
            WpfUtil.SetVisibility(_isSelected, imgMaximize);
        }

        private bool _hasAnalysisView;
        private FormattedText _fmtText, _fmtTextFit;
        private bool _isSelected;
        private DependencyFlow _dependencyDirection;
        private Brush _bg, _bgInactive, _bgSkipped, _bgInbound, _bgOutbound, _fg, _fgSkipped, _fgDependency;
        /// <summary>
        /// Starts with the normal profile until SetZoomLevel is called.
        /// </summary>
        private SizeProfile _zoomPreset = SizeProfile.GetNormalProfile();
        private Effect _selectedBorderEffect;

        #endregion

        public override string ToString()
        {
            return Table.Name;
        }
    }
}
