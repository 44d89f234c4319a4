/*
 * Builds a tab control with one tab per action category plus a final "Iterate/Loop" tab, creating
 * all of them once, when the control is first loaded. Each tab's panel reports value changes and
 * commits through handlers here, which re-raise them as this control's ValueChanged and
 * ValueCommitted events with this control as sender. Every tab starts locked. LockTabs and
 * UnlockTabs walk the items and act according to each tab's content type. Before Loaded fires
 * there are no items, so locking or unlocking at that point does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.ActionCategories;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
    #region Class CategoryTabControl
    /// <summary>
    ///     Represents a tabbed control holding one tab per action category, plus a tab for iterating web requests.
    /// </summary>
    internal sealed class CategoryTabControl : TabControl
    {
        #region Public Events
        /// <summary>
        ///     Invoked when a hosted tab reports a changed value.
        /// </summary>
        public event StringEventHandler ValueChanged;

        /// <summary>
        ///     Invoked when a hosted tab reports a committed value.
        /// </summary>
        public event StringEventHandler ValueCommitted;
        #endregion

        #region Constructor
        /// <summary>
        ///     Initializes the system.
        /// </summary>
        public CategoryTabControl()
        {
            // The tab control itself is not a focus target.
            Focusable = false;

            // FindResource throws if either key cannot be found, so construction fails instead of
            // falling back to default styling.
            Template = (ControlTemplate)FindResource("MorphTabControlCustomTemplate");
            Background = (Brush)FindResource("ControlElementBackgroundBrush");

            // Tabs are built on Loaded instead of here, after the control has joined the tree
            // where its resources and data source are reached.
            Loaded += OnLoaded;
        }
        #endregion
        
        #region Private Methods
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so that a later Loaded, such as after the control is removed and
            // re-added, does not add a second set of tabs.
            Loaded -= OnLoaded;

            // Category tabs follow the provider's order and all come before the iterate tab added
            // after them.
            foreach(var cat in ActionCategoryProvider.ActionCategories)
            {
                AddSingleCategory(cat);
            }
            
            AddIterateDataCategory();
               
            // All tabs begin locked, with any panel work cancelled, until UnlockTabs is called.
            LockTabs();
        }
        
        private void AddSingleCategory(ActionCategory category)
        {
            var header = new TextBlock
            {
                Text = category.Name,
                ToolTip = category.Description
            };

            var tab = new TabItem
            {
                Header = header,
                Style = (Style)FindResource("MorphTabItemStyle")
            };

            Items.Add(tab);

            // Each panel gets the data source from AppShell together with the category's name and
            // tags.
            var viewer = new ActionCategoryPanel(AppShell.GetDataSource(), category.Name, category.Tags)
            {
                Margin = new Thickness(5)
            };

            // The handlers are attached before the panel is shown as the tab content.
            viewer.AddValueChangedHandler(OnItemValueChanged);
            viewer.AddValueCommittedHandler(OnItemValueCommitted);
            tab.Content = viewer;
        }
        
        private void AddIterateDataCategory()
        {
            var header = new TextBlock
            {
                Text = "Iterate/Loop",
                ToolTip = "Iterate Web Request Actions which act upon iterated datasets."
            };

            var tab = new TabItem
            {
                Header = header,
                Style = (Style)FindResource("MorphTabItemStyle")
            };

            Items.Add(tab);

            // Unlike the category tabs, this tab holds a KeyValueEditor filled with fixed entries.
            var viewer = new KeyValueEditor(AppShell.GetDataSource())
            {
                Margin = new Thickness(5)
            };

            tab.Content = viewer;
            
            // Each AddItem call takes a name followed by its description.
            viewer.AddItem(
                "Send Iterating Web Request",
                "Performs one or more Web request to a JSON service and injects the result(s) into all incoming records, then flows them to the next component.");
                
            viewer.AddItem(
                "Send Selective Iterating Web Request",
                "Just like Send Iterating Web Request, except it selectively chooses the incoming records that goes through the Web request. All incoming records are still sent to the next component regardless.");

            // The remaining three entries take both their name and their description from
            // StringLookup.
            viewer.AddItem(StringLookup.Get(-1811184264), StringLookup.Get(-1811348498));
            viewer.AddItem(StringLookup.Get(-1811184323), StringLookup.Get(-1811348705));
            viewer.AddItem(StringLookup.Get(-1811184303), StringLookup.Get(-1811348721));

            viewer.AddValueChangedHandler(OnItemValueChanged);
            viewer.AddValueCommittedHandler(OnItemValueCommitted);
        }

        /// <summary>
        ///     Locks all tabs.
        /// </summary>
        public void LockTabs()
        {
            // The foreach casts each item to TabItem, which holds because only TabItems are added
            // above. Contents of any other type are skipped.
            foreach(TabItem tab in Items)
            {
                if (tab.Content is ActionCategoryPanel)
                {
                    var viewer = (ActionCategoryPanel)tab.Content;
                    // The panel is locked first, then any work it has in progress is cancelled.
                    viewer.SetLocked(true);
                    viewer.CancelWork();
                }
                else if(tab.Content is KeyValueEditor)
                {
                    ((KeyValueEditor)tab.Content).Lock();
                }
            }
        }

        /// <summary>
        ///     Unlocks all tabs.
        /// </summary>
        public void UnlockTabs()
        {
            foreach(TabItem tab in Items)
            {
                if (tab.Content is ActionCategoryPanel)
                {
                    var viewer = (ActionCategoryPanel)tab.Content;
                    viewer.SetLocked(false);
                    // Unlocking also cancels the panel's pending work, in the same way as locking.
                    viewer.CancelWork();
                }
                else if(tab.Content is KeyValueEditor)
                {
                    ((KeyValueEditor)tab.Content).Unlock();
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        ///     Raises the ValueChanged event.
        /// </summary>
        protected void OnValueChanged(StringEventArgs ee)
        {
            // With no subscribers the null-conditional call does nothing.
            ValueChanged?.Invoke(this, ee);
        }

        /// <summary>
        ///     Raises the ValueChanged event.
        /// </summary>
        protected void OnValueChanged(string text)
        {
            // Wraps the plain text in a new StringEventArgs before raising the event.
            ValueChanged?.Invoke(this, new StringEventArgs(text));
        }

        /// <summary>
        ///     Raises the ValueCommitted event.
        /// </summary>
        protected void OnValueCommitted(StringEventArgs ee)
        {
            ValueCommitted?.Invoke(this, ee);
        }

        /// <summary>
        ///     Raises the ValueCommitted event.
        /// </summary>
        protected void OnValueCommitted(string text)
        {
            ValueCommitted?.Invoke(this, new StringEventArgs(text));
        }

        /// <summary>
        /// The forwarded event carries this control as sender and passes the panel's argument
        /// object on unchanged.
        /// </summary>
        private void OnItemValueChanged(object sender, StringEventArgs ee)
        {
            OnValueChanged(ee);
        }

        private void OnItemValueCommitted(object sender, StringEventArgs ee)
        {
            OnValueCommitted(ee);
        }
        #endregion
    }
    #endregion
}
