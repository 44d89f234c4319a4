/*
 * Builds a tab control with one tab per action category from ActionCategoryProvider, plus a
 * diagnostics tab at the end, and fills it once when the control first loads. Each category tab
 * holds an ActionListPanel and the diagnostics tab holds a KeyValuePanel. Run and cancel callbacks
 * from every panel are passed on as this control's ActionRequested and ActionCancelRequested
 * events. EnableAllTabs and DisableAllTabs walk the tabs and switch each panel according to its
 * content type.
 */
using Morph.CSContracts;
using Morph.CSContracts.ActionCategories;
using Morph.CSContracts.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// Подборка действий, распределённых по вкладкам.
    /// </summary>
    internal sealed class ActionCategoryTabControl : TabControl
    {
        /// <summary>
        /// Raised when any panel, category or diagnostics, asks to run an action; the sender is
        /// this control, not the panel.
        /// </summary>
        public event StringEventHandler ActionRequested;

        public event StringEventHandler ActionCancelRequested;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ActionCategoryTabControl"/>
        /// </summary>
        public ActionCategoryTabControl() : base()
        {
            Focusable = false;
            Template = (ControlTemplate)FindResource(StringTable.bgw(1647200379));
            Background = (Brush)FindResource(StringTable.bgw(1647310083));

            // Tabs are built on first load rather than in the constructor; until then Items is
            // empty.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object _, RoutedEventArgs __)
        {
            // Unsubscribing first makes the build run only once, so a later unload and reload does
            // not add a second set of tabs.
            Loaded -= OnLoaded;

            foreach (var category in ActionCategoryProvider.ActionCategories)
            {
                BuildActionCategory(category);
            }

            // Called after the loop, so the diagnostics tab always comes after every category tab.
            BuildDiagnostics();

            // Runs after every tab exists, because EnableAllTabs only reaches panels already in
            // Items.
            EnableAllTabs();
        }

        private void BuildActionCategory(ActionCategory category)
        {
            var header = new TextBlock
            {
                Text = L(category.Name),
                ToolTip = L(category.Description)
            };

            var tab = new TabItem
            {
                Header = header,
                Style = (Style)FindResource(StringTable.bgw(1647200406))
            };

            Items.Add(tab);

            // The panel gets the category name and tags; its run and cancel callbacks are wired
            // below to the forwarding handlers.
            var panel = new ActionListPanel(AppHost.hea(), category.Name, category.Tags)
            {
                Margin = new Thickness(5),
            };
            panel.eca(CategoryActionRun);
            panel.ecc(CategoryActionCancel);

            tab.Content = panel;
        }

        private void BuildDiagnostics()
        {
            var header = new TextBlock
            {
                Text = L(StringTable.bgw(1647155101)),
                ToolTip = L(StringTable.bgw(1647155113))
            };
            var tab = new TabItem
            {
                Header = header,
                Style = (Style)FindResource(StringTable.bgw(1647200406))
            };

            Items.Add(tab);

            var panel = new KeyValuePanel(AppHost.hea())
            {
                Margin = new Thickness(5),
            };

            tab.Content = panel;

            // Only the second argument is localized; the first is passed as returned by the string
            // table.
            panel.jle(StringTable.bgw(1647155134), L(StringTable.bgw(1647219995)));
            panel.jle(StringTable.bgw(1647254486), L(StringTable.bgw(1647155166)));
            panel.jle(StringTable.bgw(1647254529), L(StringTable.bgw(1647155182)));
            panel.jle(StringTable.bgw(1647254476), L(StringTable.bgw(1647155197)));
            panel.jle(StringTable.bgw(1647254520), L(StringTable.bgw(1647159309)));

            panel.jlh(DiagnosticActionRun);
            panel.jlj(DiagnosticActionCancel);
        }

        public void EnableAllTabs()
        {
            // Each item is cast to TabItem, which holds because this class adds only TabItems to
            // Items.
            foreach (TabItem tab in Items)
            {
                // Tabs whose content is neither panel type are skipped.
                if (tab.Content is ActionListPanel)
                {
                    var list = (ActionListPanel)tab.Content;

                    list.ebv(true);
                    list.ebz();
                }
                else if (tab.Content is KeyValuePanel)
                {
                    ((KeyValuePanel)tab.Content).jlf();
                }
            }
        }

        /// <summary>
        /// Makes the same calls as EnableAllTabs, with false in place of true for list panels.
        /// </summary>
        public void DisableAllTabs()
        {
            foreach (TabItem tab in Items)
            {
                if (tab.Content is ActionListPanel)
                {
                    var list =
                            (ActionListPanel)tab.Content;

                    list.ebv(false);
                    list.ebz();
                }
                else if (tab.Content is KeyValuePanel)
                {
                    ((KeyValuePanel)tab.Content).jlg();
                }
            }
        }

        protected void RaiseActionRequested(StringEventArgs e)
        {
            // With no subscribers, the request is dropped without error.
            ActionRequested?.Invoke(this, e);
        }

        protected void RaiseActionRequested(string e)
        {
            ActionRequested?.Invoke(this, new StringEventArgs(e));
        }

        protected void RaiseActionCancelRequested(StringEventArgs e)
        {
            ActionCancelRequested?.Invoke(this, e);
        }

        protected void RaiseActionCancelRequested(string e)
        {
            ActionCancelRequested?.Invoke(this, new StringEventArgs(e));
        }

        // Возвращает локализованный текст
        private string L(string data)
        {
            return Localizer.Localize(data);
        }

        private void CategoryActionRun(object _, StringEventArgs __)
        {
            // The same args object is forwarded, so subscribers receive the panel's string
            // unchanged.
            RaiseActionRequested(__);
        }

        private void CategoryActionCancel(object _, StringEventArgs __)
        {
            RaiseActionCancelRequested(__);
        }

        private void DiagnosticActionRun(object _, StringEventArgs __)
        {
            // Diagnostics requests share the category event, so a subscriber cannot tell from the
            // event alone which tab raised it.
            RaiseActionRequested(__);
        }

        private void DiagnosticActionCancel(object _, StringEventArgs __)
        {
            RaiseActionCancelRequested(__);
        }
    }
}
