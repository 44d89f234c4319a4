/*
 * Builds a scrollable vertical list tracing one output column of an action back through the
 * lineage path from ModelServices. Each path node adds a table-name header, then a button for each
 * of its actions, then a note panel when the action has a note. Separators go between nodes.
 * Clicking a button passes its action to JumpToAction. That method navigates the work area set
 * through SetWorkArea, then selects the column that ShowLineage stored in metaColumn. A
 * selectionChanged event is exposed through lock-free add/remove methods.
 */
using Morph.Controls;
using Morph.Workflow.WorkArea;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// Shows the lineage of a column across the actions that produce it
    /// </summary>
    internal sealed class LineagePanel : UserControl
    {
        #region Fields

        /// <summary>
        /// Null until SetWorkArea is called; JumpToAction does nothing while it is null.
        /// </summary>
        WorkAreaControl workArea;

        StackPanel contentPanel;
        ActionScroller scroller;
        /// <summary>
        /// Column resolved by ShowLineage and reselected after each successful navigation.
        /// </summary>
        Morph.FSContracts.MetaColumn metaColumn;
        private event EventHandler selectionChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Only contentPanel's children change later; the scroller wrapping it stays the control's
        /// content.
        /// </summary>
        public LineagePanel()
        {
            this.contentPanel = ControlFactory.iag(Orientation.Vertical, null, null);
            this.scroller = ControlFactory.hzz(this.contentPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);

            this.Content = this.scroller;
        }

        #endregion

        #region Public Methods

        public WorkAreaControl GetWorkArea()
        {
            return workArea;
        }

        public void SetWorkArea(WorkAreaControl value)
        {
            workArea = value;
        }

        /// <summary>
        /// Clearing first makes each call replace the previous lineage; a null action or unknown
        /// column leaves the panel empty.
        /// </summary>
        public void ShowLineage(ActionBase da, string columnName)
        {
            // Remove previous
            this.contentPanel.Children.Clear();

            if (da != null)
            {
                metaColumn = da.FirstOutput.GetMetaColumn(columnName);
                if (metaColumn != null)
                {
                    var path = ModelServices.GetLineagePath(da, metaColumn);
                    // For a path of 3 nodes, this adds 3 headers with their actions and 2
                    // separators, because a separator is added only while i < Count - 1.
                    for (var i = 0; i < path.Count; i++)
                    {
                        var node = path[i];

                        // Table name header
                        var name = ControlFactory.hzw(node.Table.Name, new Thickness(10, 5, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, true, null);
                        this.contentPanel.Children.Add(name);

                        // Action(s)
                        foreach (var aa in node.Actions)
                        {
                            // Fetch the action
                            var action = aa.Item1;

                            // Create a "Button" around the action that navigates to it
                            var button = new ActionButton2()
                            {
                                Text = action.LongDisplayName,
                                Image = ActionInfoProvider.fwz(action),
                                ToolTip = StringUtil.AbbreviateWithEllipsis(action.LongDisplayName, 150), // Fit in one screen row at 1920x1080
                                Tag = action
                            };
                            // Further styling of the button before it is added to the panel.
                            button.jye(2);
                            button.jyi(new Thickness(5));
                            button.Margin = new Thickness(10, 0, 10, 0);
                            ColumnValues.kjy(button);

                            // Create click behavior that navigates to the action location
                            button.Click += OnActionButtonClick;

                            // Add this control to the child collection
                            this.contentPanel.Children.Add(button);

                            // Note panels appear only for actions with a non-empty note.
                            if (!string.IsNullOrEmpty(action.Note))
                            {
                                var note = new NoteLinkPanel()
                                {
                                    Note = action.Note,
                                    Margin = new Thickness(52, 3, 10, 3),
                                };

                                this.contentPanel.Children.Add(note);
                            }
                        }

                        // Table separator
                        if (i < path.Count - 1)
                        {
                            // FindResource throws when the key is not found, which would abort
                            // ShowLineage partway through.
                            var separator = new Separator()
                            {
                                Margin = new Thickness(10, 5, 10, 0),
                                Background = (Brush)this.FindResource(StringTable.bgw(1647310075))
                            };

                            this.contentPanel.Children.Add(separator);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            // The action comes back from the Tag set when the button was created.
            var da = (ActionBase)((ActionButton2)sender).Tag;
            this.JumpToAction(da);
        }

        /// <summary>
        /// Navigates first and selects the column only when NavigateToAction reports success.
        /// </summary>
        public void JumpToAction(ActionBase da)
        {
            if (this.GetWorkArea() != null && metaColumn != null)
            {
                if (this.GetWorkArea().NavigateToAction(da))
                {
                    this.GetWorkArea().SelectedTableControl.SelectMetaColumn(metaColumn);
                }
            }
        }

        #endregion

        #region Event Publishers

        /// <summary>
        /// Same compare-and-swap subscribe loop, retrying until the field was not changed
        /// concurrently.
        /// </summary>
        public void AddSelectionChanged(EventHandler value)
        {
            EventHandler eventHandler = selectionChanged;
            EventHandler value2;
            do
            {
                value2 = eventHandler;
                eventHandler = Interlocked.CompareExchange(ref this.selectionChanged, value2 + value, value2);
            }
            while (eventHandler != value2);
        }

        /// <summary>
        /// Matching removal loop; removing an absent handler leaves the delegate unchanged.
        /// </summary>
        public void RemoveSelectionChanged(EventHandler value)
        {
            EventHandler eventHandler = selectionChanged;
            EventHandler value2;
            do
            {
                value2 = eventHandler;
                eventHandler = Interlocked.CompareExchange(ref this.selectionChanged, value2 - value, value2);
            }
            while (eventHandler != value2);
        }

        /// <summary>
        /// Raises selectionChanged with empty event args; nothing happens when there are no
        /// subscribers.
        /// </summary>
        protected void OnSelectionChanged()
        {
            selectionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
