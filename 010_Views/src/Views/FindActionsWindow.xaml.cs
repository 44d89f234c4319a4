/*
 * Shows a modeless window that finds actions by column name and lists them with icon, name, table
 * and note. It registers itself with AppServices while open, so the static ShowFindActions reuses
 * the open window instead of creating another one. The search mode picks one of two ActionQueries
 * lookups, and each search replaces the list contents. Pressing Enter, double-clicking or the
 * modify button opens the current item in the configure-processor window. Window placement and
 * column widths are restored at construction and saved after closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Transformations;
using Morph.FindActions;

namespace Views
{

    internal sealed partial class FindActionsWindow : Window
    {
        /// <summary>
        /// Order matters here: the columns must exist before restoreWindowPlacement applies stored
        /// column widths. A null or empty startSearch leaves the box empty and runs no search.
        /// </summary>
        public FindActionsWindow(string startSearch)
        {
            InitializeComponent();
            
            // Registered before anything else so ShowFindActions can find this window; the
            // registration is cleared again in OnClosing.
            AppServices.SetFindActionsWindow(this);
            Owner = AppServices.GetMainWindow();

            initListItemsControl();
            restoreWindowPlacement();

            columnNameBox.Focus();

            if (!string.IsNullOrEmpty(startSearch))
            {
                ColumnName = startSearch;
                SearchActions();
            }
        }
        
        /// <summary>
        /// A null, empty or whitespace name makes SearchActions return at once, so the previous
        /// results stay in the list.
        /// </summary>
        public void ShowWithColumnName(string searchColumnName)
        {
            Show();

            ColumnName = searchColumnName;
            SearchActions();
        }
	
	#region OnClosing
		
        protected override void OnClosing(CancelEventArgs e)
        {
            // The registration is cleared when closing starts, so any later ShowFindActions call
            // constructs a fresh window instead of reusing this one.
            AppServices.SetFindActionsWindow(null);

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            saveWindowPlacement();

            base.OnClosed(e);
        }
	
	#endregion OnClosing

        private void onModifyActionButtonClicked(object sender, RoutedEventArgs e)
        {
            openSelectedActionInConfigureProcessorWindow();
        }

        private void onCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void onFindColumnAccessDependentsButtonClicked(object sender, RoutedEventArgs e)
        {
            SearchActions();
        }

	    /// <summary>
	    /// Sets up three columns with widths 240, 100 and 150. Selection changes keep RunButton in
	    /// sync, and a double-click opens the current item.
	    /// </summary>
	    private void initListItemsControl()
	    {
		actionList.SetItemType(typeof(FindActionsListItem));

		actionList.AddItem(ResourceStrings.Lookup(1419670858), ResourceStrings.Lookup(1419670858), 240);
		actionList.AddItem(ResourceStrings.Lookup(1419660225), ResourceStrings.Lookup(1419650679), 100);
		actionList.AddItem(ResourceStrings.Lookup(1419725117), ResourceStrings.Lookup(1419651516), 150);

		actionList.SetColumnNames(new [] { ResourceStrings.Lookup(1419654622) });

		actionList.SetSelectionChangedHandler(onModifyActionButtonIsEnabledChanged);
		// The clicked index is ignored; the action is read from the list's current item.
		actionList.SetItemDoubleClickHandler(new Action<int>(index => openSelectedActionInConfigureProcessorWindow()));
	    }
		
        /// <summary>
        /// SearchModeGroup index 0 finds actions needing an output column with this name; any other
        /// index looks up the column's usage in the transformation model.
        /// </summary>
        public void SearchActions()
        {
            if (string.IsNullOrWhiteSpace(ColumnName)) return;

            var actionsNeedingNewColumnName = SearchModeGroup.SelectedIndex == 0
                ? ActionQueries.ActionsNeedingOutputColumnWithName(AppServices.GetDefault(), ColumnName)
                : ActionQueries.TransformationModelColumnUsage(AppServices.GetDefault(), ColumnName);

            initActionsNeedingColumnName(actionsNeedingNewColumnName);
        }

        public string ColumnName
        {
            get { return columnNameBox.Text; }
            set { columnNameBox.Text = value; }
        }

        private void openSelectedActionInConfigureProcessorWindow()
        {
            // The null check covers the case where no item is current, and then nothing opens.
            var selectedItem = (FindActionsListItem)actionList.GetCurrentItem();
            if (selectedItem != null)
            {
                AppServices.GetConfigureProcessorActionWindow().OpenAction(selectedItem.Action);
            }
        }

        /// <summary>
        /// Builds a new source list, so old results are dropped; an empty query result empties the
        /// list.
        /// </summary>
        private void initActionsNeedingColumnName(List<ActionBase> actionsNeedingColumn)
        {
            var itemSource = new List<FindActionsListItem>();
            foreach (var actionNeedingColumn in actionsNeedingColumn)
            {
                // Before display, each occurrence of one resource string in the note is replaced
                // by another.
                var listItem = new FindActionsListItem(ActionImages.GetImage(actionNeedingColumn), actionNeedingColumn.LongDisplayName, 
                                                              actionNeedingColumn.Table.Name, actionNeedingColumn.Note.Replace(ResourceStrings.Lookup(1419672697), ResourceStrings.Lookup(1419669261)),
                                                              actionNeedingColumn);
                itemSource.Add(listItem);
            }

            actionList.SetItemsSource(itemSource);
        }

        private void onColumnNameTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
			// The search button stays disabled while the box is empty or only whitespace.
			SearchButton.IsEnabled = !string.IsNullOrWhiteSpace(ColumnName);
        }
		
        private void onColumnNameTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SearchActions();
            }
        }
		
        private void onModifyActionButtonIsEnabledChanged()
        {
            // RunButton is enabled only while the list has a current item.
            RunButton.IsEnabled = actionList.GetCurrentItem() != null;
        }
		
        private void onFindActionsListViewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter on the list opens the current action, just like a double-click.
            if (e.Key == Key.Return)
            {
                openSelectedActionInConfigureProcessorWindow();
            }
        }

        private void restoreWindowPlacement()
        {
            WindowPlacement.Restore(this, AppServices.GetPersistentSettings().FindActionsWindowLocationAndSize, true);
            CommandBinder.RestoreColumnWidths(actionList, AppServices.GetPersistentSettings().FindActionsWindowColumnWidths);
        }

        private void saveWindowPlacement()
        {
            WindowPlacement.Save(this, AppServices.GetPersistentSettings().FindActionsWindowLocationAndSize);
            CommandBinder.SaveColumnWidths(actionList, AppServices.GetPersistentSettings().FindActionsWindowColumnWidths);
        }

        /// <summary>
        /// A window that is already registered is shown with the new name and searched again;
        /// otherwise the constructor runs the search itself when columnName is not empty.
        /// </summary>
        public static void ShowFindActions(string columnName)
        {
            if (AppServices.GetFindActionsWindow() != null)
            {
                AppServices.GetFindActionsWindow().ShowWithColumnName(columnName);
                return;
            }

            var window = new FindActionsWindow(columnName);
            window.Show();
        }
    }
}
