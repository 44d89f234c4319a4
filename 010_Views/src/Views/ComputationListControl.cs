using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Panel that lists the current computations, newest first.
    /// </summary>
    internal sealed class ComputationListControl : UserControl
    {
        private readonly StackPanel _panelWhenEmpty;

        private readonly TextBlock _emptyTextBlock;

        #region CONSTRUCTORS

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ComputationListControl()
        {
            _panelWhenEmpty = ControlFactory.CreateStackPanel(Orientation.Vertical,
                                                              null,
                                                              null,
                                                              HorizontalAlignment.Stretch,
                                                              VerticalAlignment.Stretch);

            Content = ControlFactory.CreateContentScroller(_panelWhenEmpty,
                                                           false,
                                                           null,
                                                           ScrollBarVisibility.Disabled,
                                                           ScrollBarVisibility.Auto,
                                                           null);

            _emptyTextBlock = ControlFactory.CreateTextBlock(LabelResources.Ai_Chat_Reset_Message,
                                                             new Thickness(5, 10, 10, 10),
                                                             HorizontalAlignment.Stretch,
                                                             VerticalAlignment.Center,
                                                             true,
                                                             false,
                                                             false,
                                                             null,
                                                             12);

            ServerLinkHub.GetComputationMonitor().ComputationAppeared += OnComputationAppeared;

            // On removal the count is still recomputed and raised even when no view matched the
            // id, so listeners always get the current number.
            ServerLinkHub.GetComputationMonitor().ComputationDisappeared += (computationItem, _) =>
            {
                var existingControl = FindItemView(computationItem.ComputationId);
                if (existingControl is not null)
                {
                    _panelWhenEmpty.Children.Remove(existingControl);
                }

                UpdateEmpty();
                UpdateCount(GetItemCount());
            };

            ServerLinkHub.GetComputationMonitor().ComputationUpdated += OnComputationUpdated;

            // The panel is rebuilt when the day changes, most likely so that displays tied to the
            // date are refreshed.
            DayChangeNotifier.AddDayChanged(OnDayChanged);
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Called when a computation is updated.
        /// </summary>
        private void OnComputationUpdated(ComputationItem computationItem, string message)
        {
            FindItemView(computationItem.ComputationId)?.UpdateStatusDisplay();
        }

        /// <summary>
        /// Called when a computation appears.
        /// </summary>
        private void OnComputationAppeared(ComputationItem computationItem, string _)
        {
            // A computation with no EventSource gets no view, but the empty marker and the count
            // are still refreshed.
            if (computationItem.EventSource is not null)
            {
                var existingControl = FindItemView(computationItem.ComputationId);

                // Checking for an existing view first keeps one view per id. FindItemView uses
                // SingleOrDefault and would throw on a duplicate.
                if (existingControl is null)
                {
                    existingControl = new ComputationItemControl(computationItem) { Margin = new Thickness(5) };

                    // Inserting at index 0 keeps the newest computation at the top, the same order
                    // that Refresh builds.
                    _panelWhenEmpty.Children.Insert(0, existingControl);

                    existingControl.UpdateStatusDisplay();
                }
            }

            UpdateEmpty();
            UpdateCount(GetItemCount());
        }

        /// <summary>
        /// Called when the day changes.
        /// Will rebuild the panel.
        /// </summary>
        private void OnDayChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Return the first <c>ComputationItemControl</c> from a given <c>Computation</c> <c>id</c>.
        /// Return null if there is no match.
        /// </summary>
        public ComputationItemControl? FindItemView(string id)
        {
            // This throws if two views share one id, so callers must never add a second view for
            // the same computation.
            return GetUiControlList().SingleOrDefault(c => c.GetComputation().ComputationId == id);
        }

        /// <summary>
        /// Initialize the panel with controls for all the current computations.
        /// </summary>
        public void Refresh()
        {
            // Clearing also removes the empty text block, and UpdateEmpty adds it back when no
            // computations are left.
            _panelWhenEmpty.Children.Clear();
            
            // get all the computations and sort them in descending order
            var computations = ServerLinkHub.GetComputationMonitor().GetComputationsSnapshot().OrderByDescending(c => c.StartTimestamp);

            if (!CollectionUtil.IsEnumerableNullOrEmpty(computations))
            {
                foreach (var computation in computations)
                {
                    var control = new ComputationItemControl(computation) { Margin = new Thickness(5) };
                    _panelWhenEmpty.Children.Add(control);
                    control.UpdateStatusDisplay();
                }
            }

            UpdateEmpty();
            UpdateCount(GetItemCount());
        }

        /// <summary>
        /// Methods that adds or removes the textblock that shows an empty panel.
        /// </summary>
        private void UpdateEmpty()
        {
            // Only ComputationItemControl children are counted, so the empty text block never
            // counts toward the total.
            var elements       = GetItemCount();
            var containsEmpty  = _panelWhenEmpty.Children.Contains(_emptyTextBlock);

            // Both checks are needed, so the text block is never added twice and never removed
            // when it is absent.
            if (elements == 0 && !containsEmpty)
            {
                _panelWhenEmpty.Children.Add(_emptyTextBlock);
            }
            else if (elements > 0 && containsEmpty)
            {
                _panelWhenEmpty.Children.Remove(_emptyTextBlock);
            }
        }

        /// <summary>
        /// Asks to cancel the computation with the given id, using this control's window as owner.
        /// </summary>
        public async void LoadAsync(string computationId)
        {
            await ComputationFormatter.CancelComputationAsync(computationId, Window.GetWindow(this));
        }

        /// <summary>
        /// Return the list of <c>ComputationItemControl</c>s in the <c>_panelWhenEmpty</c>.
        /// </summary>
        private List<ComputationItemControl> GetUiControlList()
        {
            // A new list is returned on each call, so callers may change the panel while iterating
            // the result.
            return _panelWhenEmpty.Children.OfType<ComputationItemControl>().ToList();
        }

        /// <summary>
        /// Return the count <c>ComputationItemControl</c>s in the <c>_panelWhenEmpty</c>.
        /// </summary>
        public int GetItemCount()
        {
            return GetUiControlList().Count;
        }

        /// <summary>
        /// Event that indicates the panel control count has changed.
        /// </summary>
        public event ObjectEventHandler<int>? CountChanged;

        /// <summary>
        /// Helper method to invoke this class' event.
        /// </summary>
        protected void UpdateCount(int count) => CountChanged?.Invoke(this, new ObjectEventArgs<int>(count));

        #endregion
    }
}
