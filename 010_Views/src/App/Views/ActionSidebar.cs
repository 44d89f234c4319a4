/*
 * Shows a table's actions as a vertical list of numbered buttons inside a scrolling drop zone.
 * Clicking a button shows that action in the workspace. Pressing the left button starts a reorder
 * drag through an ActionDragDropHelper, and a drop rebuilds the list. The dragDropHelper field is
 * non-null only while such a drag runs, and it gates both rebuilds and the drag handlers. SetTable
 * and SetWorkspace must be called before RebuildActionButtons, because the handlers and the
 * rebuild read both through the getters without null checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed partial class ActionSidebar : UserControl
    {

        #region Fields

        /// <summary>
        /// Supplies the actions list, the active action and the stored sidebar scroll offset.
        /// </summary>
        private WorkspaceTableControl table;
        private dje_zDHUSTAKX86RM38WP4ZNGMSY4AMMVQ4SXLX_ejd workspace;
        private bool showAddButton;
        private StackPanel actionsPanel;
        private DropZone scrollHost;
        /// <summary>
        /// Set only between the start of a button drag and its drop or end; null at all other
        /// times.
        /// </summary>
        private ActionDragDropHelper dragDropHelper;

        #endregion

        public ActionSidebar()
        {
            // The margin keeps 10 units free on the left and right of every button, and the scroll
            // host becomes the control's only content.
            actionsPanel = ControlFactory.bkw(Orientation.Vertical, new Thickness(10, 0, 10, 0), null);
            scrollHost = ControlFactory.bkp(actionsPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            scrollHost.zzf();
            Content = scrollHost;
        }

        #region Properties

        public WorkspaceTableControl GetTable()
        {
            return table;
        }

        public void SetTable(WorkspaceTableControl e)
        {
            table = e;
        }

        public dje_zDHUSTAKX86RM38WP4ZNGMSY4AMMVQ4SXLX_ejd GetWorkspace()
        {
            return workspace;
        }

        public void SetWorkspace(dje_zDHUSTAKX86RM38WP4ZNGMSY4AMMVQ4SXLX_ejd e)
        {
            workspace = e;
        }

        public bool GetShowAddButton()
        {
            return showAddButton;
        }

        public void SetShowAddButton(bool e)
        {
            showAddButton = e;
        }

        #endregion

        /// <summary>
        /// Keeps the offset on the table rather than on this control, so that a rebuild can put the
        /// list back where the user left it.
        /// </summary>
        private void OnScrollChanged(object e, ScrollChangedEventArgs s)
        {
            GetTable().SidebarVerticalScrollOffset = scrollHost.VerticalOffset;
        }

        /// <summary>
        /// Recreates every child of the panel from the table's current action order and highlights
        /// the active action. Notes and the optional append button are added along the way.
        /// </summary>
        public void RebuildActionButtons()
        {
            // Skipped while a drag is running, so the buttons the helper captured at drag start
            // stay the ones on screen.
            if (dragDropHelper != null) return;
            actionsPanel.Children.Clear();
            // Numbering is one-based on the list position, so the third action with display name
            // "Sort" is labelled "3. Sort".
            var enumerator = ((ModelObject)GetTable().Table).Actions.Cast<ActionBase>().Select((action, index) => new
            {
                text = string.Format("{0}. {1}", index + 1, action.LongDisplayName),
                action
            }).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    var o = enumerator.Current;
                    var btn = new ActionButton
                    {
                        Text = o.text,
                        Image = ActionImageProvider.jem(o.action),
                        ToolTip = StringUtil.AbbreviateWithEllipsis(o.text, 150),
                        Tag = o.action
                    };
                    btn.kjx(2);
                    // Only the button whose action is the table's ActiveAction starts highlighted.
                    btn.kjz(o.action == GetTable().ActiveAction);
                    btn.kkb(new Thickness(5));
                    // The action is read back from the clicked button's Tag. When the module
                    // editor is open, xrc runs on the project host before the action is shown.
                    btn.Click += delegate (object sender, RoutedEventArgs args)
                    {
                        var actionBase = (ActionBase)((ActionButton)sender).Tag;
                        if (GetWorkspace().IsModuleEditorOpen()) GetWorkspace().GetProjectHost().xrc();
                        GetWorkspace().TryShowAction(actionBase);
                    };
                    // Acts only while the left button is pressed. It snapshots the current
                    // buttons, makes the pressed action active between wzk(true) and wzk(false),
                    // refreshes the highlight and prepares the table. It then passes the button
                    // and its single action to gkl.
                    btn.mvq(delegate (object sender, MouseEventArgs e)
                    {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            dragDropHelper = new ActionDragDropHelper(Orientation.Vertical, GetTable(), this, GetActionButtons().Cast<Control>().ToList());
                            var pressedButton = (ActionButton)sender;
                            var actionBase = (ActionBase)pressedButton.Tag;
                            GetWorkspace().actionPanel.wzk(true);
                            GetTable().SetActiveAction(actionBase, true);
                            GetWorkspace().actionPanel.wzk(false);
                            UpdateSelection();
                            GetTable().InitializeDragDropHelper();
                            dragDropHelper.gkl(pressedButton, new List<ActionBase>
                            {
                                actionBase
                            });
                            // Clearing the field afterwards lets the next RebuildActionButtons
                            // call run again.
                            dragDropHelper = null;
                        }
                    });
                    // These four handlers reach the helper only when a drag from this sidebar is
                    // running.
                    btn.DragEnter += new DragEventHandler(OnButtonDragEnter);
                    btn.DragLeave += new DragEventHandler(OnButtonDragLeave);
                    btn.DragOver += new DragEventHandler(OnButtonDragOver);
                    btn.Drop += new DragEventHandler(OnButtonDrop);
                    actionsPanel.Children.Add(btn);
                    ActionValueFormatter.cfo(btn);
                    // A note is placed directly below its button, indented 48 units.
                    // GetActionButtons skips it by type, so button indexes ignore notes.
                    if (!string.IsNullOrEmpty(o.action.Note))
                    {
                        actionsPanel.Children.Add(new DocumentationNote
                        {
                            Note = o.action.Note,
                            Margin = new Thickness(48, 3, 0, 3)
                        });
                    }
                }
            }
            finally
            {
                // Same disposal that a foreach over the enumerator would perform.
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            // The append control always comes last, after every action and note, and exists only
            // when showAddButton is true. Its click calls wzs(true) on the workspace action panel.
            if (GetShowAddButton())
            {
                actionsPanel.Children.Add(ControlFactory.bkg("Append report...", ImageLoader.een("MORPH_IMG_E67BA3BFE7C541779D067CE9D251DAC9"), new double?(140), null, 28, 28, new Thickness(0, 10, 5, 0), new Thickness(3), HorizontalAlignment.Center, VerticalAlignment.Center, "AppendActionButton", Orientation.Horizontal, null, delegate (object e, RoutedEventArgs s)
                {
                    GetWorkspace().actionPanel.wzs(true);
                }));
            }
            // The handler is detached while the stored offset is applied, then reattached.
            scrollHost.ScrollChanged -= new ScrollChangedEventHandler(OnScrollChanged);
            scrollHost.ScrollToVerticalOffset(GetTable().SidebarVerticalScrollOffset);
            scrollHost.ScrollChanged += new ScrollChangedEventHandler(OnScrollChanged);
        }

        /// <summary>
        /// Must be called explicitly; the constructor does not attach OnLoaded.
        /// </summary>
        public void SubscribeLoaded()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// Returns the buttons in panel order, excluding notes and the append control.
        /// </summary>
        private List<ActionButton> GetActionButtons()
        {
            return (from object child in actionsPanel.Children
                    where child is ActionButton
                    select child).Cast<ActionButton>().ToList();
        }

        /// <summary>
        /// Matches on the Tag reference. A null action gives null, and SingleOrDefault throws if
        /// two buttons carry the same action.
        /// </summary>
        private ActionButton FindButton(ActionBase e)
        {
            if (e == null) return null;
            else return GetActionButtons().SingleOrDefault((ActionButton u) => u.Tag == e);
        }

        /// <summary>
        /// Clears every highlight first, so at most one button stays highlighted, and none if the
        /// active action has no button.
        /// </summary>
        private void UpdateSelection()
        {
            GetActionButtons().ForEach(delegate (ActionButton u)
            {
                u.kjz(false);
            });
            ActionButton activeButton = FindButton(GetTable().ActiveAction);
            if (activeButton != null)
            {
                activeButton.kjz(true);
            }
        }

        private void OnButtonDragEnter(object e, DragEventArgs s)
        {
            // The field is read once into a local, so the call uses a consistent value even if the
            // field changes.
            var helper = dragDropHelper;
            helper?.gko((ActionButton)e, s);
        }

        private void OnButtonDragLeave(object e, DragEventArgs s)
        {
            var helper = dragDropHelper;
            helper?.gkp();
        }

        private void OnButtonDragOver(object e, DragEventArgs s)
        {
            var helper = dragDropHelper;
            helper?.gkq((ActionButton)e, s);
        }

        /// <summary>
        /// After the helper handles the drop, the field is cleared first so that the rebuild is not
        /// skipped. The rebuild then shows the new order.
        /// </summary>
        private void OnButtonDrop(object e, DragEventArgs s)
        {
            scrollHost.zzh();
            var helper = dragDropHelper;
            helper?.gkn((ActionButton)e, s);
            dragDropHelper = null;
            RebuildActionButtons();
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            scrollHost.zzg();
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            scrollHost.zzh();
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Drags that carry no ActionBase return before reaching base, so only action drags reach
        /// zzi and the base handling.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ActionBase)))
            {
                return;
            }
            scrollHost.zzi(e);
            base.OnPreviewDragOver(e);
        }
    }
}
