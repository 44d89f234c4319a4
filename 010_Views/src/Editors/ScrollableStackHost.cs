/*
 * Lists ProblemSelector items top to bottom in a stack panel wrapped in a scroll viewer made by
 * ControlFactory, which becomes the control's content. Items are added, removed, moved to the top
 * and counted only through the panel's children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed class ScrollableStackHost : UserControl
    {
        private readonly StackPanel myFrameworkElementLindingStackPanel;

        public ScrollableStackHost()
        {
            myFrameworkElementLindingStackPanel =
                ControlFactory.CreateStackPanel(Orientation.Vertical, null, null);

            Content = ControlFactory.CreateScrollViewer(myFrameworkElementLindingStackPanel,
                false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, 
                null);
        }


        public void AddItem(ProblemSelector frameworkElementLinding)
        {
            // The 10-unit margin is set only here, so an item passed straight to PrependItem keeps
            // its own margin.
            frameworkElementLinding.Margin = new Thickness(10);
            myFrameworkElementLindingStackPanel.Children.Add(frameworkElementLinding);
        }

        public void RemoveItem(ProblemSelector frameworkElementLinding)
        {
            myFrameworkElementLindingStackPanel.Children.Remove(frameworkElementLinding);
        }

        public void PrependItem(ProblemSelector frameworkElementLinding)
        {
            // WPF will not insert an element already in this panel, so removing it first turns the
            // call into a move to the top. Removing an absent item does nothing.
            myFrameworkElementLindingStackPanel.Children.Remove(frameworkElementLinding);
            myFrameworkElementLindingStackPanel.Children.Insert(0, frameworkElementLinding);
        }

        public int GetItemCount()
        {
            return myFrameworkElementLindingStackPanel.Children.Count;
        }


    }
}
