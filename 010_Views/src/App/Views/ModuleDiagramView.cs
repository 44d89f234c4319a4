/*
 * Shows a module's groups as draggable views on a canvas, and keeps selection, dependency
 * highlights, grid settings and file drops in step with the ProjectModel passed to the
 * constructor. RefreshDiagram is the central step. It clears the canvas, builds one GroupView per
 * group of the editor's current module, lays out groups that have no location in wrapping rows,
 * and then restores a selection. Selection lives in zGroupViewSelected and flows through
 * SetSelectedGroupItem, which reorders the canvas, recomputes highlights and notifies the editor.
 * Group dragging uses three handlers attached to each view, which share the drag-mode, start-point
 * and origin fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Table = Morph.CSContracts.Table;
using TableDependency = Morph.CSContracts.ModelDependencies.TableDependency;

namespace App.Views
{
    internal sealed partial class ModuleDiagramView : UserControl
    {
        private ProjectModel zUiParent;
        private Module zModule;
        private DiagramSurface zObjectDragger;
        private DiagramController zObjectResizer;
        /// <summary>
        /// Drag state: Move only between a mouse-capture start and end on a group view, otherwise
        /// None; OnGroupMouseMove ignores events unless it is Move.
        /// </summary>
        private DragMode zInteraction;
        /// <summary>
        /// Pointer position at drag start, in this control's coordinates; null when no drag is
        /// running.
        /// </summary>
        private Point? zMouseDragStartPoint;
        /// <summary>
        /// The dragged view's Left/Top at drag start; the move handler adds the pointer delta to
        /// it.
        /// </summary>
        private Point? zCanvasOrigin;
        private GroupView zGroupViewSelected;
        private Morph.Controls.EnumComboBox zCmbDependencyMode;
        private GridSettingsControl zDependencyHighlightConfig;
        private DropAdorner zDrawingsDragBox;
        /// <summary>
        /// Starts from GridMetrics.iid() and is replaced as a whole by ApplyGridSettings. Model
        /// positions go through its ihx, and stored positions are read back through ihw.
        /// </summary>
        private GridMetrics zSnapper = GridMetrics.iid();

        public ModuleDiagramView(ProjectModel e) : base()
        {
            // Runs first so the XAML-named parts such as DiagramCanvas exist before the two
            // helpers are handed this control.
            InitializeComponent();

            zObjectDragger = new DiagramSurface(this);
            zObjectResizer = new DiagramController(this);

            zUiParent = e;
        }

        #region UiParent
        public ProjectModel GetEditor()
        {
            return zUiParent;
        }
        #endregion
        #region Module
        public Module GetModule()
        {
            return zModule;
        }
        #endregion
        #region ObjectDragger
        public DiagramSurface GetSurface()
        {
            return zObjectDragger;
        }
        #endregion
        #region ObjectResizer
        public DiagramController GetController()
        {
            return zObjectResizer;
        }
        #endregion

        #region Update
        public void RefreshDiagram()
        {
            // Without a module from the editor the diagram is left as it is; zModule is otherwise
            // re-read on every refresh.
            if (GetEditor().aceh() == null)
                return;
            zModule = GetEditor().aceh();
            // The selected group and model object are captured before the canvas is cleared,
            // because the old views are discarded and the selection must be looked up again on the
            // new ones.
            Group sg = zGroupViewSelected?.odk();
            ModelObject mob = zGroupViewSelected?.odm()?.ModelObject;

            // Forces a layout pass so that ActualWidth, used below to wrap unplaced groups, is
            // current.
            this.UpdateLayout();

            DiagramCanvas.Children.Clear();

            // Both are deferred queries over Groups. Any and Max below run before the second loop
            // assigns positions.
            var gaWithLocation = GetModule().Groups.Where(ga => ga.HasLocation);
            var gaWithoutLocation = GetModule().Groups.Where(ga => !ga.HasLocation);

            foreach (var ga in gaWithLocation)
            {
                GroupView lge = new GroupView(ga, this);
                lge.odj(GetGridSettings()); lge.ocl();
                DiagramCanvas.Children.Add(lge);
                // Placed groups keep their stored model position, read back through zSnapper.ihw
                // onto the canvas.
                lge.Left = zSnapper.ihw((double)ga.Left); lge.Top = zSnapper.ihw((double)ga.Top);
                lge.odo(OnGroupMouseCaptureStart);
                lge.odq(OnGroupMouseMove);
                lge.ods(OnGroupMouseCaptureEnd);
            }

            // Unplaced groups start at (20, 20), or 20 units below the lowest bottom of the placed
            // groups when any exist.
            double left = 20; double top = 20;
            if (gaWithLocation.Any())
                top = gaWithLocation.Max(ga => ga.Bottom.Value) + 20;
            double maxHeights = 0;

            foreach (var ga in gaWithoutLocation)
            {
                GroupView lge = new GroupView(ga, this);
                lge.odj(GetGridSettings()); lge.ocl();
                // Wraps to a new row when the group would pass 30 units short of the control's
                // width. Example with ActualWidth 500 and groups 200 wide: the first goes at left
                // 20 (220 ≤ 470), the second at 240 (440 ≤ 470), and the third wraps (660 > 470)
                // to left 10, one row height plus 20 lower.
                if (left + ga.Width > (ActualWidth - 30))
                {
                    left = 10;
                    top += maxHeights + 20;
                    // maxHeights tracks the tallest group in the current row, so the next wrap
                    // clears all of it.
                    maxHeights = (double)ga.Height;
                }
                else
                {
                    if ((double)ga.Height > maxHeights)
                        maxHeights = (double)ga.Height;
                }
                // The computed position is written back to the group model through ihx, while the
                // view gets the raw value.
                ga.Left = zSnapper.ihx(left);
                ga.Top = zSnapper.ihx(top);
                DiagramCanvas.Children.Add(lge);
                lge.Left = left; lge.Top = top;
                lge.odo(OnGroupMouseCaptureStart);
                lge.odq(OnGroupMouseMove);
                lge.ods(OnGroupMouseCaptureEnd);
                left += (double)ga.Width + 20;
            }

            // The old selected view no longer exists, so the field is reset before a selection is
            // chosen again.
            zGroupViewSelected = null;
            // Restore priority: the previous model object if it still has a view, then the
            // previous group, then the editor's acgd object, then the editor's acgo group.
            if (mob != null && FindItemForModelObject(mob) != null)
                SelectModelObject(mob);
            else if (sg != null)
                SelectGroup(sg);
            else if (GetEditor().acgd() != null)
                SelectModelObject(GetEditor().acgd());
            else if (GetEditor().acgo() != null)
                SelectGroup(GetEditor().acgo());

            // The surface and controller are refreshed after all views exist and selection is
            // restored.
            GetSurface().hew();
            GetController().cvl();
            DiagramCanvas.InvalidateMeasure();
        }
        #endregion
        #region Clear
        public void ClearItems()
        {
            DiagramCanvas.Children.Clear();
        }
        #endregion

        #region MouseCaptureStart
        /// <summary>
        /// Selects the pressed group, calls ode on it and records where the drag started.
        /// </summary>
        void OnGroupMouseCaptureStart(object e, MouseButtonEventArgs s)
        {
            GroupView g = (GroupView)e;
            SetSelectedGroupItem(g);
            g.ode();
            // The start point is kept in this control's coordinates, not the group's, because the
            // group's own coordinate space moves with it during the drag.
            zMouseDragStartPoint = g.TranslatePoint(s.GetPosition(g), this);
            zCanvasOrigin = new Point(g.Left, g.Top);
            zInteraction = DragMode.Move;
            DiagramCanvas.InvalidateVisual();
        }
        #endregion
        #region MouseMove
        void OnGroupMouseMove(object e, MouseEventArgs s)
        {
            if (zInteraction != DragMode.Move)
                return;

            GroupView g = (GroupView)e;

            // The pointer is clamped to non-negative coordinates, and the resulting position is
            // clamped again below.
            var p = g.TranslatePoint(s.GetPosition(g), this);
            if (p.X < 0)
                p.X = 0;
            if (p.Y < 0)
                p.Y = 0;

            int gLe = (int)p.X;
            // New position = origin + pointer delta. Example: start (100, 50), origin (40, 30),
            // pointer now (130, 45) gives delta (30, -5) and position (70, 25).
            int deltaLe = gLe - (int)zMouseDragStartPoint.Value.X;
            int lLe = (int)zCanvasOrigin.Value.X + deltaLe; if (lLe < 0) lLe = 0;
            int gTo = (int)p.Y;
            int dgaltaVia = gTo - (int)zMouseDragStartPoint.Value.Y;
            int lTo = (int)zCanvasOrigin.Value.Y + dgaltaVia; if (lTo < 0) lTo = 0;

            // Returns when the integer position has not changed, so the helpers are not refreshed
            // and the model is not flagged as changed.
            if (g.Left == lLe && g.Top == lTo)
                return;

            g.Left = lLe;
            // View and model are updated together; the model value goes through zSnapper.ihx.
            g.odk().Left = zSnapper.ihx(lLe);
            g.Top = lTo;
            g.odk().Top = zSnapper.ihx(lTo);
            zObjectDragger.hez();
            zObjectResizer.cvm();
            // Any real move marks the editor's aceg() object as changed.
            GetEditor().aceg().IsChanged = true;
        }
        #endregion
        #region MouseCaptureEnd
        /// <summary>
        /// Ends the drag: calls odf on the view, clears both points and returns to None so later
        /// move events are ignored.
        /// </summary>
        void OnGroupMouseCaptureEnd(object e, MouseButtonEventArgs s)
        {
            GroupView g = (GroupView)e;
            g.odf();
            zMouseDragStartPoint = null;
            zCanvasOrigin = null;
            DiagramCanvas.InvalidateMeasure();
            zInteraction = DragMode.None;
            DiagramCanvas.InvalidateVisual();
        }
        #endregion

        #region SelectedGroup
        /// <summary>
        /// Gets the selected group.
        /// </summary>
        public Group GetSelectedGroup()
        {
            return GetSelectedGroupItem()?.odk();
        }
        /// <summary>
        /// Sets the selected group.
        /// </summary>
        public void SelectGroup(Group e)
        {
            // A null group clears the selection; a group with no view also ends up with no
            // selection, because FindItemForGroup returns null.
            if (e != null)
                SetSelectedGroupItem(FindItemForGroup(e));
            else
                SetSelectedGroupItem(null);
        }
        #endregion
        #region SelectedModelObject
        public ModelObject GetSelectedModelObject()
        {
            return GetSelectedModelObjectItem()?.ModelObject;
        }
        /// <summary>
        /// Null does nothing here, so it never clears a selection. A model object without a view
        /// passes null on, which only recomputes highlights.
        /// </summary>
        public void SelectModelObject(ModelObject e)
        {
            if (e != null)
                SelectModelObjectItem(FindItemForModelObject(e));
        }
        #endregion
        #region SelectedModelObjectUiElement
        public ModelObjectView GetSelectedModelObjectItem()
        {
            return GetSelectedGroupItem()?.odm();
        }
        /// <summary>
        /// Selects the view's owning group (from aejy) and clears the object selection of every
        /// other group. Both steps run between acdn.thq(true) and acdn.thq(false), and only after
        /// that is the object selected in its group.
        /// </summary>
        public void SelectModelObjectItem(ModelObjectView e)
        {
            if (e != null)
            {
                GetEditor().acdn.thq(true);

                SetSelectedGroupItem(e.aejy());
                foreach (GroupView d in GetGroupItems().Except(new[] { GetSelectedGroupItem() }).ToList())
                {
                    d.odn(null);
                }

                GetEditor().acdn.thq(false);

                GetSelectedGroupItem().odn(e);
            }
            UpdateHighlights();
        }
        /// <summary>
        /// Searches groups in canvas child order and returns the first match. SetSelectedGroupItem
        /// moves the selected group to the end of that order.
        /// </summary>
        public ModelObjectView FindItemForModelObject(ModelObject e)
        {
            foreach (GroupView d in GetGroupItems())
            {
                ModelObjectView lte = d.odc(e);
                if (lte != null)
                    return lte;
            }
            return null;
        }
        #endregion
        #region Update Highlights
        /// <summary>
        /// Recomputes every highlight from the selected model object. Views highlighted in this
        /// pass are collected in tmp2, and every other view is reset to None at the end.
        /// </summary>
        public void UpdateHighlights()
        {
            ModelObject mo = GetSelectedModelObject();

            List<ModelObjectView> tmp = CollectModelObjectItems();
            List<ModelObjectView> tmp2 = new List<ModelObjectView>();

            if (mo == null)
            {
                foreach (ModelObjectView tm in tmp)
                {
                    tm.aekt(HighlightKind.None);
                }
            }
            else
            {
                // For a table, tables that depend on it get DependentOnThis and tables it depends
                // on get DependsOnThis. A table in both lists ends up with DependsOnThis, because
                // that loop runs second.
                Table ta = mo as Table;
                if (ta != null)
                {
                    TableDependency[] dependents = Morph.Engine.ModelDependencies.GetDependentTables(ta.Module, ta);
                    TableDependency[] dependsOn = Morph.Engine.ModelDependencies.GetDependentOnTables(ta);

                    foreach (TableDependency d in dependents)
                    {
                        ModelObjectView t = FindItemForModelObject(d.Table);
                        if (t != null)
                        {
                            t.aekt(HighlightKind.DependentOnThis);
                            tmp2.Add(t);
                        }
                    }

                    foreach (TableDependency d in dependsOn)
                    {
                        ModelObjectView t = FindItemForModelObject(d.Table);
                        if (t != null)
                        {
                            t.aekt(HighlightKind.DependsOnThis);
                            tmp2.Add(t);
                        }
                    }
                }
                else
                {
                    // A chart or cross table highlights only its source table, as DependsOnThis.
                    // Any other kind of model object leaves every view at None.
                    if ((mo is Chart) || (mo is CrossTable))
                    {
                        Table t = null;
                        if (mo is Chart)
                        {
                            t = ((Chart)mo).SourceTable;
                        }
                        else
                        {
                            if (mo is CrossTable)
                            {
                                t = ((CrossTable)mo).SourceTable;
                            }
                        }
                        if (t != null)
                        {
                            ModelObjectView dependsOnThis = FindItemForModelObject(t);
                            if (dependsOnThis != null)
                            {
                                dependsOnThis.aekt(HighlightKind.DependsOnThis);
                                tmp2.Add(dependsOnThis);
                            }
                        }
                    }
                }
            }

            // Except compares the views themselves, so a view added to tmp2 more than once is
            // still left alone only once.
            foreach (ModelObjectView tm in tmp.Except(tmp2))
            {
                tm.aekt(HighlightKind.None);
            }
        }
        #endregion
        #region Focus
        public GroupView GetSelectedGroupItem()
        {
            return zGroupViewSelected;
        }
        /// <summary>
        /// Central selection step. It marks exactly the matching view as selected, clears the
        /// object selection in the rest, recomputes highlights and calls acdn.tht on the editor. A
        /// null argument deselects all groups.
        /// </summary>
        public void SetSelectedGroupItem(GroupView e)
        {
            zGroupViewSelected = e;

            foreach (GroupView d in GetGroupItems())
            {
                d.IsSelected = (d == zGroupViewSelected);
                if (!d.IsSelected)
                    d.odn(null);
            }
            if (zGroupViewSelected != null)
            {
                // Removing and re-adding the view puts it last among the canvas children, so WPF
                // draws it above the other groups.
                DiagramCanvas.Children.Remove(zGroupViewSelected);
                DiagramCanvas.Children.Add(zGroupViewSelected);
                zGroupViewSelected.Focus();
            }

            UpdateHighlights();
            // The controller is refreshed on selection changes only when the dependency mode
            // follows the selected group.
            if (GetDependencyMode() == ModuleDiagramDependencyMode.SelectedGroup)
                GetController().cvl();
            GetEditor().acdn.tht();
        }
        public IEnumerable<GroupView> GetGroupItems()
        {
            // Only GroupView children count, in canvas order.
            return DiagramCanvas.Children.OfType<GroupView>();
        }
        public GroupView FindItemForGroup(Group e)
        {
            // SingleOrDefault returns null when no view matches and throws if two views share the
            // same group.
            return GetGroupItems().SingleOrDefault(l => l.odk() == e);
        }
        public List<ModelObjectView> CollectModelObjectItems()
        {
            List<ModelObjectView> t = new List<ModelObjectView>();
            foreach (GroupView row in GetGroupItems())
            {
                t.AddRange(row.odd());
            }
            return t;
        }
        #endregion

        #region OnChildModelAssert
        public void ShowModelObject(ModelObject obj)
        {
            // Both calls xwk on the editor's acee() object before handing the item to the editor.
            GetEditor().acee().xwk();
            GetEditor().acge(obj);
        }
        public void ShowGroup(Group ga)
        {
            GetEditor().acee().xwk();
            GetEditor().acgp(ga);
        }
        #endregion

        #region OnUiElementMouseDown
        /// <summary>
        /// Passes the object to acge, then calls ackx(true), without going through this view's own
        /// selection methods.
        /// </summary>
        public void SelectModelObjectSilently(ModelObject e)
        {
            GetEditor().acge(e);
            GetEditor().ackx(true);
        }
        #endregion
        #region OnMouseDown
        void OnControlMouseDown(object e, MouseButtonEventArgs s)
        {
            // Only a press directly on the empty canvas, not on a group view, clears the
            // selection, and only while SidePanel.tww() is false.
            if (Mouse.DirectlyOver == DiagramCanvas && !SidePanel.tww())
            {
                ClearSelection();
            }
        }
        #endregion

        #region OnMenuItem_ModuleDiagram_CreateGroup_Click
        void OnAddGroupMenuItemClick(object e, RoutedEventArgs s)
        {
            // The position is taken relative to this control, not to DiagramCanvas.
            AddGroupAt(Mouse.GetPosition(this));
        }
        #endregion
        #region OnMenuItem_ModuleDiagram_NextObject_Click
        /// <summary>
        /// Cycles through the selected group's model objects. With no object selected, the first is
        /// chosen. After the last (for example index 2 of 3) it wraps to index 0. A group with a
        /// single, already selected object leaves it unchanged.
        /// </summary>
        public void SelectNextModelObject()
        {
            if (GetSelectedGroup() == null)
                return;

            if (GetSelectedModelObject() == null)
            {
                if (GetSelectedGroup().ModelObjects.Count > 0)
                {
                    SelectModelObject(GetSelectedGroup().ModelObjects[0]);
                }
            }
            else
            {
                if (GetSelectedGroup().ModelObjects.Count > 1)
                {
                    // If the selected object is not in the list, IndexOf gives -1 and the first
                    // object is selected.
                    int index = GetSelectedGroup().ModelObjects.IndexOf(GetSelectedModelObject());
                    if (index < GetSelectedGroup().ModelObjects.Count - 1)
                    {
                        SelectModelObject(GetSelectedGroup().ModelObjects[index + 1]);
                    }
                    else
                    {
                        SelectModelObject(GetSelectedGroup().ModelObjects[0]);
                    }
                }
            }
        }
        #endregion
        #region OnMenuItem_ModuleDiagram_NextGroup_Click
        /// <summary>
        /// Cycles forward through the module's groups and wraps to the first after the last. With
        /// nothing selected, or a group not in the list (IndexOf -1), it selects index 0.
        /// </summary>
        public void SelectNextGroup()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetModule().Groups))
                return;

            if (GetSelectedGroup() == null)
            {
                SelectGroup(GetModule().Groups[0]);
            }
            else
            {
                int index = GetModule().Groups.IndexOf(GetSelectedGroupItem().odk());
                if (index < GetModule().Groups.Count - 1)
                {
                    index++;
                }
                else
                {
                    index = 0;
                }
                SelectGroup(GetModule().Groups[index]);
            }
        }
        #endregion
        #region OnMenuItem_ModuleDiagram_PreviousGroup_Click
        /// <summary>
        /// Mirror of SelectNextGroup. It starts from the last group when nothing is selected, and
        /// wraps from index 0 (or -1) to the last.
        /// </summary>
        public void SelectPreviousGroup()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetModule().Groups))
                return;

            if (GetSelectedGroup() == null)
            {
                SelectGroup(GetModule().Groups[GetModule().Groups.Count - 1]);
            }
            else
            {
                int index = GetModule().Groups.IndexOf(GetSelectedGroupItem().odk());
                if (index > 0)
                {
                    index--;
                }
                else
                {
                    index = GetModule().Groups.Count - 1;
                }
                SelectGroup(GetModule().Groups[index]);
            }
        }
        #endregion

        #region NavigateToSelected
        /// <summary>
        /// Clears every group's object selection and then the group selection, all between
        /// acdn.thq(true) and acdn.thq(false), and calls acdn.tht once more afterwards.
        /// </summary>
        void ClearSelection()
        {
            GetEditor().acdn.thq(true);

            foreach (GroupView d in GetGroupItems().ToList())
            {
                d.odn(null);
            }
            SetSelectedGroupItem(null);

            GetEditor().acdn.thq(false);
            GetEditor().acdn.tht();
        }
        #endregion

        #region DependencyMode
        /// <summary>
        /// Read from the combo box, so SetModeSelector must have supplied one first.
        /// </summary>
        public ModuleDiagramDependencyMode GetDependencyMode()
        {
            return zCmbDependencyMode.SelectedEnumValue<ModuleDiagramDependencyMode>();
        }
        public void SetDependencyMode(ModuleDiagramDependencyMode e)
        {
            zCmbDependencyMode.Initialize<ModuleDiagramDependencyMode>(e);
        }
        public Morph.Controls.EnumComboBox GetModeSelector()
        {
            return zCmbDependencyMode;
        }
        /// <summary>
        /// Subscribes OnDependencyModeChanged, so every change of the selection is passed to the
        /// controller.
        /// </summary>
        public void SetModeSelector(Morph.Controls.EnumComboBox e)
        {
            zCmbDependencyMode = e;
            if (zCmbDependencyMode != null)
            {
                zCmbDependencyMode.SelectionChanged += OnDependencyModeChanged;
            }
        }
        void OnDependencyModeChanged(object e, SelectionChangedEventArgs s)
        {
            // The controller gets the new mode through cvk before cvl refreshes it.
            GetController().cvk(GetDependencyMode());
            GetController().cvl();
        }
        #endregion
        #region Snapper
        public GridSettings GetGridSettings()
        {
            return zSnapper.igo();
        }
        /// <summary>
        /// One new GridMetrics instance is built and handed to both the surface and the controller,
        /// so they and this view share the same metrics.
        /// </summary>
        public void ApplyGridSettings(GridSettings e)
        {
            zSnapper = GridMetrics.iif(e);
            zObjectDragger.hev(zSnapper);
            zObjectResizer.cvi(zSnapper);
        }
        #endregion
        #region DependencyHighlight Colors
        public GridSettingsControl GetGridSettingsControl()
        {
            return zDependencyHighlightConfig;
        }
        /// <summary>
        /// Pushes the current grid settings into the control before subscribing
        /// OnGridSettingsChanged.
        /// </summary>
        public void SetGridSettingsControl(GridSettingsControl e)
        {
            zDependencyHighlightConfig = e;
            if (zDependencyHighlightConfig != null)
            {
                zDependencyHighlightConfig.ajdr(GetGridSettings());
                zDependencyHighlightConfig.ajds(OnGridSettingsChanged);
            }
        }

        /// <summary>
        /// Settings are applied before RefreshDiagram, because the rebuilt GroupViews read
        /// GetGridSettings during the refresh.
        /// </summary>
        void OnGridSettingsChanged(object e, EventArgs s)
        {
            ApplyGridSettings(zDependencyHighlightConfig.ajdq());
            RefreshDiagram();
        }
        #endregion

        #region Menu_ModuleDiagram_UserCanAddMenuItems
        public bool IsEditingAllowed()
        {
            return GetEditor().achu();
        }
        #endregion
        #region Menu_ModuleDiagram_UserCanChangeMenuItems
        public bool HasSelectedModelObject()
        {
            return (GetSelectedModelObject() != null);
        }
        #endregion
        #region Menu_ModuleDiagram_AddGroup_Click
        /// <summary>
        /// Creates a group, registers it with the editor, logs it and posts an AddGroupAction, then
        /// places, shows and selects it. Any exception is reported through AppContext2.bwr instead
        /// of being thrown.
        /// </summary>
        public void AddGroupAt(Point? loc)
        {
            try
            {
                Group ga = new Group(ModuleHelper.gfy(AppContext2.bvz()));

                GetEditor().acei().icm(ga, -1);

                ErrorLogger.cog(ga);
                EventBus.eff(new AddGroupAction(ga, -1));

                if (loc == null)
                {
                    // With no location, the group goes at x = 10, 10 units below the lowest view
                    // bottom. Bottoms at 120 and 300 give (10, 310); an empty canvas gives (10,
                    // 10).
                    double maxBottom = GetGroupItems().Any() ? GetGroupItems().Max(l => l.Top + l.ActualHeight) + 10 : 10;
                    loc = new Point(10, maxBottom);
                }

                // The position is set on the model before RefreshDiagram rebuilds the views, which
                // is why FindItemForGroup can find the new group's view afterwards.
                ga.Left = zSnapper.ihx(loc.Value.X);
                ga.Top = zSnapper.ihx(loc.Value.Y);
                RefreshDiagram();

                GroupView lge = FindItemForGroup(ga);
                lge.BringIntoView();
                SetSelectedGroupItem(lge);
            }
            catch (Exception ex)
            {
                AppContext2.bwr(ex, @"Failed to create the ga");
            }
        }
        #endregion
        #region Menu_ModuleDiagram_Mode_Click
        /// <summary>
        /// Like the next few menu handlers, it first passes the current selection to acge, then
        /// runs the editor operation, then rebuilds the diagram.
        /// </summary>
        public void ApplyLayoutOptions(bool e, bool s)
        {
            GetEditor().acge(GetSelectedModelObject());
            GetEditor().achk(e, s);
            RefreshDiagram();
        }
        #endregion
        #region Menu_ModuleDiagram_Delete_Clicked
        public void ResetLayout()
        {
            GetEditor().acge(GetSelectedModelObject());
            GetEditor().achv();
            RefreshDiagram();
        }
        #endregion
        #region Menu_ModuleDiagram_AssertSelected_Clicked
        public void ApplyGridLayout()
        {
            GetEditor().acge(GetSelectedModelObject());
            GetEditor().achx(true);
            RefreshDiagram();
        }
        #endregion
        #region Menu_ModuleDiagram_Rename_Clicked
        public void RenameModelObject(ModelObject mo)
        {
            GetEditor().acge(mo);
            string cvo = mo.Name;
            // The name is edited in place through ref. The editor is called, and the diagram
            // rebuilt, only when the dialog returns true and the name differs from the current
            // one.
            if (InputDialog.ofx(ref cvo, StringResources.bcp(1620321395), 0, true, false, null, null, Window.GetWindow(this)))
                if (cvo != mo.Name)
                {
                    GetEditor().achc(mo, cvo);
                    RefreshDiagram();
                }
        }
        #endregion
        #region Menu_ModuleDiagram_Properties_Clicked
        public void DeleteSelectedModelObject()
        {
            GetEditor().acge(GetSelectedModelObject());
            GetEditor().ache();
            RefreshDiagram();
        }
        #endregion
        #region Menu_ModuleDiagram_Rename_Clicked
        public void RenameSelectedModelObject()
        {
            if (GetSelectedModelObject() != null)
            {
                GetEditor().acge(GetSelectedModelObject());
                RenameModelObject(GetSelectedModelObject());
            }
        }
        #endregion
        #region Menu_ModuleDiagram_ShowTableRowData_Clicked
        public void SelectTable(Table t)
        {
            GetEditor().acge(t);
            GetEditor().acjy(t);
            RefreshDiagram();
        }
        #endregion
        #region Menu_ModuleDiagram_Image
        /// <summary>
        /// Keeps at most one drop preview. A new one is created only when none exists and an image
        /// or a non-empty name is supplied.
        /// </summary>
        public void ShowDropPreview(ImageSource img, string location)
        {
            if (zDrawingsDragBox == null)
            {
                if (img != null || (string.IsNullOrEmpty(location) == false))
                {
                    zDrawingsDragBox = new DropAdorner(this, img, location, true);
                    AdornerLayer.GetAdornerLayer(this).Add(zDrawingsDragBox);
                }
            }
        }
        /// <summary>
        /// Clearing the field lets the next drag create a fresh preview.
        /// </summary>
        public void HideDropPreview()
        {
            if (zDrawingsDragBox != null)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(zDrawingsDragBox);
                zDrawingsDragBox = null;
            }
        }
        #endregion
        #region OnControlDragEnter
        void OnControlDragEnter(object e, DragEventArgs s)
        {
            // While MessageDialogs.fab() or FileDialogs.fww() is true, drags are refused and no
            // preview is shown.
            if (MessageDialogs.fab() || FileDialogs.fww())
            {
                s.Effects = DragDropEffects.None;
                s.Handled = true;
                return;
            }

            if (s.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var f = (string[])s.Data.GetData(DataFormats.FileDrop);
                // A preview is built only for a single dropped file; several files get none.
                if (f.Length == 1)
                {
                    ImageDropHelper.imw(f[0], out string fn, out ImageSource img);
                    ShowDropPreview(img, fn);
                    s.Handled = true;
                }
            }
        }
        #endregion
        #region OnControlDragLeave
        void OnControlDragLeave(object e, DragEventArgs s)
        {
            HideDropPreview();
            s.Handled = true;
        }
        #endregion
        #region OnDragOver
        void OnControlDragOver(object e, DragEventArgs s)
        {
            if (MessageDialogs.fab() || FileDialogs.fww())
            {
                s.Effects = DragDropEffects.None;
                s.Handled = true;
                return;
            }

            if (s.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The effect defaults to None and is raised only for a single path, after shortcut
                // resolution, that is a directory or passes ImageDropHelper.imx.
                s.Effects = DragDropEffects.None;
                var f = (string[])s.Data.GetData(DataFormats.FileDrop);
                if (f.Length == 1)
                {
                    string path = ShortcutHelper.ResolveShortcut(f[0]);

                    if (FileSystemUtil.IsDirectoryPath(path) || ImageDropHelper.imx(path))
                    {
                        // Despite the names, these test the effects the drag source allows, not
                        // the keys. Move is preferred over Copy.
                        bool altDown = (s.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
                        bool controlDown = (s.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;

                        if (altDown)
                        {
                            s.Effects = DragDropEffects.Move;
                        }
                        else if (controlDown)
                        {
                            s.Effects = DragDropEffects.Copy;
                        }
                    }
                }
            }
            s.Handled = true;
        }
        #endregion
        #region OnDrop
        void OnControlDrop(object e, DragEventArgs s)
        {
            // Adds GetEditor().ackw() to the two dialog checks used during drag-over. The preview
            // is hidden on both paths.
            if (MessageDialogs.fab() || FileDialogs.fww() || GetEditor().ackw())
            {
                HideDropPreview();
                s.Effects = DragDropEffects.None;
                s.Handled = true;
                return;
            }

            HideDropPreview();

            if (s.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var f = (string[])s.Data.GetData(DataFormats.FileDrop);
                // Only a single file is passed on, as its resolved shortcut target, to xvt on the
                // editor's acee(). Multiple files are marked handled but ignored.
                if (f.Length == 1)
                {
                    string path = ShortcutHelper.ResolveShortcut(f[0]);
                    GetEditor().acee().xvt(path, null);
                }
                s.Handled = true;
            }
        }
        #endregion

        #region LoadRegistrySettings_()
        /// <summary>
        /// Expects SetGridSettingsControl and SetModeSelector to have supplied their controls,
        /// since both are used without null checks here.
        /// </summary>
        public void LoadConfiguration()
        {
            ApplyGridSettings(AppContext2.buk().ModuleDiagramConfiguration.clx());
            SetDependencyMode(AppContext2.buk().ModuleDiagramConfiguration.clz());
            // ajdt is called with the handler before ajdr pushes the loaded settings, and ajds is
            // called with it afterwards, the same call SetGridSettingsControl uses to attach it.
            zDependencyHighlightConfig.ajdt(OnGridSettingsChanged);
            zDependencyHighlightConfig.ajdr(GetGridSettings());
            zDependencyHighlightConfig.ajds(OnGridSettingsChanged);
        }
        #endregion
        #region SaveRegistrySettings_()
        /// <summary>
        /// Writes back the same two values LoadConfiguration reads: grid settings and dependency
        /// mode.
        /// </summary>
        public void SaveConfiguration()
        {
            AppContext2.buk().ModuleDiagramConfiguration.cly(GetGridSettings());
            AppContext2.buk().ModuleDiagramConfiguration.cma(GetDependencyMode());
        }
        #endregion
    }
}
