/*
 * Builds a WPF tab control with one tab per action category plus a final tags tab, and re-exposes
 * the panels' callbacks as two events of its own. Tabs are created once, on the first Loaded, and
 * each one hosts a CategoryPanel or a TagPanel with a 5-unit margin. Handlers registered on each
 * panel route into RaiseActionRequested or RaiseItemRequested, which invoke subscribers with this
 * control as the sender. RefreshTabs and ResetTabs walk the existing tabs, so they do nothing
 * until OnLoaded has filled Items.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.ActionCategories;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    internal sealed class CategoryTabControl : System.Windows.Controls.TabControl
    {
        /// <summary>
        /// Backing delegate for ActionRequested. It is null while nobody subscribes, which
        /// RaiseActionRequested checks before invoking.
        /// </summary>
        private SelectionChangedHandler actionRequested;

        /// <summary>
        /// Backing delegate for ItemRequested, with the same null-means-no-subscribers rule.
        /// </summary>
        private SelectionChangedHandler itemRequested;

        public CategoryTabControl()
        {
            this.Focusable = false;
            // FindResource throws when the key cannot be found, so the template and brush
            // resources must be reachable from this control at construction time.
            this.Template = (ControlTemplate)this.FindResource(ResourceStrings.Lookup(1419680702));
            this.Background = (Brush)this.FindResource(ResourceStrings.Lookup(1419673253));
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Unsubscribing first means a later Loaded, which WPF raises again when the control
            // re-enters the visual tree, cannot add a second set of tabs.
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);
            // Tab order follows the provider's enumeration, and the tags tab is always appended
            // last. For example, three categories give four tabs, with tags at index 3.
            foreach (ActionCategory current in ActionCategoryProvider.ActionCategories)
            {
                this.AddCategoryTab(current);
            }
            this.AddTagsTab();
            // Running RefreshTabs here sends every new panel through the same refresh path as
            // later public calls.
            this.RefreshTabs();
        }

        private void AddCategoryTab(Morph.CSContracts.ActionCategories.ActionCategory category)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = category.Name;
            textBlock.ToolTip = category.Description;
            TextBlock header = textBlock;
            TabItem item = new TabItem();
            item.Header = header;
            item.Style = (Style)this.FindResource(ResourceStrings.Lookup(1419680873));
            TabItem tabItem = item;
            base.Items.Add(tabItem);
            // Each category panel gets that category's name and tags, plus the default service
            // object.
            CategoryPanel newPanel = new CategoryPanel(AppServices.GetDefault(), category.Name, category.Tags);
            newPanel.Margin = new Thickness(5.0);
            CategoryPanel panel = newPanel;
            // Both callbacks replace the panel as sender with this control: guc feeds
            // ActionRequested through OnActionRequested, and the gue lambda feeds ItemRequested.
            panel.guc(new SelectionChangedHandler(this.OnActionRequested));
            panel.gue(new SelectionChangedHandler(delegate (object sender, ConnectorErrorEventArgs args)
            {
                    this.RaiseItemRequested(args);
            }));
            tabItem.Content = panel;
        }

        private void AddTagsTab()
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = ResourceStrings.Lookup(1419709394);
            textBlock.ToolTip = ResourceStrings.Lookup(1419709406);
            TextBlock header = textBlock;
            TabItem item = new TabItem();
            item.Header = header;
            item.Style = (Style)this.FindResource(ResourceStrings.Lookup(1419680873));
            TabItem tabItem = item;
            base.Items.Add(tabItem);
            TagPanel newPanel = new TagPanel(AppServices.GetDefault());
            newPanel.Margin = new Thickness(5.0);
            TagPanel panel = newPanel;
            tabItem.Content = panel;
            // Five bld calls, each with a pair of resource strings, run in fixed order after the
            // panel becomes the tab's content.
            panel.bld(ResourceStrings.Lookup(1419709427), ResourceStrings.Lookup(1419686030));
            panel.bld(ResourceStrings.Lookup(1419709347), ResourceStrings.Lookup(1419709365));
            panel.bld(ResourceStrings.Lookup(1419709509), ResourceStrings.Lookup(1419709534));
            panel.bld(ResourceStrings.Lookup(1419709549), ResourceStrings.Lookup(1419709447));
            panel.bld(ResourceStrings.Lookup(1419709463), ResourceStrings.Lookup(1419709480));
            // This mirrors the category wiring: blg feeds ActionRequested and bli feeds
            // ItemRequested, with this control as sender.
            panel.blg(new SelectionChangedHandler(delegate (object sender, ConnectorErrorEventArgs args)
            {
                    this.RaiseActionRequested(args);
            }));
            panel.bli(new SelectionChangedHandler(this.OnItemRequested));
        }

        public void RefreshTabs()
        {
            // Every entry is cast to TabItem, which holds because only TabItems are added. Tabs
            // whose content is neither panel type are skipped.
            foreach (TabItem tabItem in base.Items)
            {
                if (tabItem.Content is CategoryPanel)
                {
                    CategoryPanel panel = (CategoryPanel)tabItem.Content;
                    // RefreshTabs passes true to gtx, and ResetTabs passes false; both then call
                    // gub. Tag panels get ble here and blf in ResetTabs.
                    panel.gtx(true);
                    panel.gub();
                }
                else if (tabItem.Content is TagPanel)
                {
                    ((TagPanel)tabItem.Content).ble();
                }
            }
        }

        public void ResetTabs()
        {
            foreach (TabItem tabItem in base.Items)
            {
                if (tabItem.Content is CategoryPanel)
                {
                    CategoryPanel panel = (CategoryPanel)tabItem.Content;
                    panel.gtx(false);
                    panel.gub();
                }
                else if (tabItem.Content is TagPanel)
                {
                    ((TagPanel)tabItem.Content).blf();
                }
            }
        }

        public event SelectionChangedHandler ActionRequested
        {
            add
            {
                // Lock-free add: take a snapshot, combine, and publish with CompareExchange. If
                // another thread changed the field in between, the returned value differs from the
                // snapshot and the loop retries with the fresh list, so no subscription is lost.
                SelectionChangedHandler eventHandler = this.actionRequested;
                SelectionChangedHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    SelectionChangedHandler value2 = (SelectionChangedHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<SelectionChangedHandler>(ref this.actionRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                // Same retry loop using Delegate.Remove. Removing a handler that is not in the
                // list leaves it unchanged, and removing the last handler sets the field back to
                // null.
                SelectionChangedHandler eventHandler = this.actionRequested;
                SelectionChangedHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    SelectionChangedHandler value2 = (SelectionChangedHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<SelectionChangedHandler>(ref this.actionRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        public event SelectionChangedHandler ItemRequested
        {
            add
            {
                SelectionChangedHandler eventHandler = this.itemRequested;
                SelectionChangedHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    SelectionChangedHandler value2 = (SelectionChangedHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<SelectionChangedHandler>(ref this.itemRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                SelectionChangedHandler eventHandler = this.itemRequested;
                SelectionChangedHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    SelectionChangedHandler value2 = (SelectionChangedHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<SelectionChangedHandler>(ref this.itemRequested, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        protected void RaiseActionRequested(ConnectorErrorEventArgs args)
        {
            // The null check makes raising the event a no-op when there are no subscribers.
            if (this.actionRequested != null)
            {
                this.actionRequested(this, args);
            }
        }

        protected void RaiseActionRequestedMessage(string message)
        {
            if (this.actionRequested != null)
            {
                // Wraps a bare message in new event args so callers can raise the event without
                // building args themselves.
                this.actionRequested(this, new ConnectorErrorEventArgs(message));
            }
        }

        protected void RaiseItemRequested(ConnectorErrorEventArgs args)
        {
            if (this.itemRequested != null)
            {
                this.itemRequested(this, args);
            }
        }

        protected void RaiseItemRequestedMessage(string message)
        {
            if (this.itemRequested != null)
            {
                this.itemRequested(this, new ConnectorErrorEventArgs(message));
            }
        }

        /// <summary>
        /// Named forwarder registered through guc on each category panel; it drops the panel's
        /// sender.
        /// </summary>
        private void OnActionRequested(object sender, ConnectorErrorEventArgs args)
        {
            this.RaiseActionRequested(args);
        }

        /// <summary>
        /// Named forwarder registered through bli on the tags panel; it drops the panel's sender.
        /// </summary>
        private void OnItemRequested(object sender, ConnectorErrorEventArgs args)
        {
            this.RaiseItemRequested(args);
        }
    }
}
