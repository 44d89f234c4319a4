/*
 * Shows one card per computation in a vertical scrolling stack, newest at the top, and keeps it in
 * step with the computation publisher's events. An appeared event adds a card only when it comes
 * from a catalog source and no card with that id exists yet. A disappeared event removes the card,
 * and an updated event refreshes it in place. A BuildUi notification discards all cards and
 * rebuilds them from the publisher's current snapshot. Cards are located by scanning the panel's
 * children for a matching ComputationId.
 */
namespace App.Views
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts.Computations;

    internal sealed class ModelInspectorPage : UserControl
    {
        private StackPanel _stackPanel;

        public ModelInspectorPage()
        {
            _stackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null);

            Content = 
                ControlFactory.CreateScrollViewer(
                    _stackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);

            ComputationService.PublisherInstance().ComputationAppeared += e =>
            {
                if (e.EventSource is CatalogEventSource)
                {
                    ComputationView card = FindItem(e.ComputationId); 
                    
                    // Skipping existing ids keeps one card per computation, which FindItem's
                    // SingleOrDefault depends on.
                    if (card == null)
                    {
                        card = new ComputationView(e) { Margin = new Thickness(5) };
                        
                        //// New card pushed to front
                        _stackPanel.Children.Insert(0, card);

                        card.UpdateComputationItem();
                    }
                }
            };

            ComputationService.PublisherInstance().ComputationDisappeared += e =>
            {
                ComputationView card = FindItem(e.ComputationId);
                if (card != null)
                {
                    _stackPanel.Children.Remove(card);
                }
            };

            ComputationService.PublisherInstance().ComputationUpdated += BuildMicroAnimationItemUpdated;
            
            EventHub.SubscribeBuildUi(Instance_BuildUi);
        }
        
        /// <summary>
        /// Update a computation card.
        /// </summary>
        private void BuildMicroAnimationItemUpdated(ComputationItem iev)
        {
            ComputationView item = FindItem(iev.ComputationId);
            // Does nothing when no card exists, e.g. for an update about a computation whose
            // appearance was not from a catalog source.
            item?.UpdateComputationItem();
        }

        private void Instance_BuildUi(object sender, System.EventArgs e)
        {
            RebuildItems();
        }

        /// <summary>
        /// Given a ComputationId returns the corresponding control
        /// representing the actual state of the computation.
        /// </summary>
        public ComputationView FindItem(string cid)
        {
            // Scans all cards each call; SingleOrDefault throws InvalidOperationException if two
            // cards share the same id.
            return BuildModelInspectorCards().SingleOrDefault(v => v.ComputationItem().ComputationId == cid);
        }

        public void RebuildItems()
        {
            //// Recreate the list of cards from the current
            //// snapshot of computations.
            _stackPanel.Children.Clear();
            
            ComputationItem[] arrComputationSnapShot = ComputationService.PublisherInstance().GetComputationsSnapshot();
            
            // Walks the snapshot backwards so its last element ends up at the top, matching the
            // Insert(0) order used for new cards. Example: snapshot [A, B, C] shows C, B, A from
            // top to bottom.
            for (int i = arrComputationSnapShot.Length - 1; i >= 0; i--)
            {
                ComputationView microAnimationCard = new ComputationView(arrComputationSnapShot[i])
                {
                    Margin = new Thickness(5)
                };

                _stackPanel.Children.Add(microAnimationCard);
                microAnimationCard.UpdateComputationItem();
            }
        }

        /// <summary>
        /// Returns the list of computation cards shown in the panel.
        /// </summary>
        private List<ComputationView> BuildModelInspectorCards()
        {
            return _stackPanel.Children.OfType<ComputationView>().ToList();
        }

        public void ShowDetails(string computationId)
        {
            ComputationQueries.OpenDetails(computationId, Window.GetWindow(this));
        }
    }
}
