/*
 * Hosts a catalog list, a status panel and an item editor in tabs, and switches the layout between
 * a home view and an editor view. The constructor wires the list, editor and browser to this page
 * and subscribes to app activation: activation refreshes the view once the host is ready, and
 * deactivation hides the editor commands. UpdateView returns to the home tab and loads filters
 * only the first time it finds a connection; later calls only refresh, and with no connection the
 * status panel replaces the list. Static helpers fetch an item by id and route it to an opener
 * depending on whether it is computed and on its result type.
 */
using System.Runtime.CompilerServices;

namespace App.Views
{
	#region File: ./Source/Morph.Client.Wpf/WorkerBar/MainViewModel.cs

	internal sealed partial class CatalogPage
		: System.Windows.Controls.UserControl
		, ICommandHost
		, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// ViewTabs_SelectionChanged calls methods on this without a null check, so SetSession has
		/// to run before the tabs change.
		/// </summary>
		private CatalogSession session;

		private NavigationHost navigator;

		public CatalogPage()
		{
			InitializeComponent();
			SetNavigator(new NavigationHost(this));
			CatalogList.Attach(this);
			ItemEditor.Attach(this);
			ItemBrowser.SetEditor(ItemEditor);

			// The registry's open-file check is answered by the item editor through IsFileOpen.
			FilterRegistry.RegisterOpenFileCheck(IsFileOpen);

			AppHost.AddActivatedHandler((s, e) => Activated());
			AppHost.AddDeactivatedHandler((s, e) => Deactivated());
		}

		public CatalogSession GetSession()
		{
			return session;
		}

		public void SetSession(CatalogSession e)
		{
			session = e;
		}

		public NavigationHost GetNavigator()
		{
			return navigator;
		}

		private void SetNavigator(NavigationHost e)
		{
			navigator = e;
		}

		/// <summary>
		/// Set by the first UpdateView that finds a connection, so filters load once; later
		/// connected updates only refresh the list.
		/// </summary>
		private bool catalogLoaded;

		private async void Activated()
		{
			// The view is touched only after the host reports ready, and this wait cannot be
			// cancelled.
			await AppHost.WaitForReadyAsync(System.Threading.CancellationToken.None);
			UpdateView();
		}

		private bool IsFileOpen(string path)
		{
			return ItemEditor.IsFileOpen(path);
		}

		private async void Deactivated()
		{
			await AppHost.WaitForReadyAsync(System.Threading.CancellationToken.None);
			ShowHome();
		}

		public void UpdateView()
		{
			// If this changes the selection, ViewTabs_SelectionChanged runs and applies the home
			// layout.
			ViewTabs.SelectedItem = HomeTab;

			if (AppHost.IsConnected())
			{
				if (!catalogLoaded)
				{
					CatalogList.LoadFilters();
					CatalogList.Refresh();
					catalogLoaded = true;
				}
				else
				{
					CatalogList.Refresh();
				}
				StatusPanel.HideStatus();
			}
			else
			{
				StatusPanel.ShowDisconnected();
				StatusPanel.RefreshStatus();
			}

			// The list and the status panel are shown exclusively: exactly one of them is visible.
			Morph.CSContracts.Util.WpfUtil.SetVisibility(AppHost.IsConnected(), CatalogList);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(!AppHost.IsConnected(), StatusPanel);
		}

		public void ShowHome()
		{
			GetNavigator().HideEditorCommands();
		}

		public void ShowItem(Morph.CSContracts.Catalog.CatalogItem e)
		{
			ViewTabs.SelectedItem = EditorTab;
			ItemEditor.Open(e);
		}

		public void ShowItem(Morph.CSContracts.Computations.ComputationItem e)
		{
			ViewTabs.SelectedItem = EditorTab;
			ItemEditor.Open(e);
		}

		private void ViewTabs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			Morph.CSContracts.Util.WpfUtil.SetVisibility(ViewTabs.SelectedItem == EditorTab, ItemEditor);

			if (ViewTabs.SelectedItem == HomeTab)
			{
				// The session is suspended only when it is active, and it is resumed under the
				// same check on the other branch.
				if (GetSession().IsActive())
				{
					GetSession().Suspend();
					ViewTabs.Collapse();
				}

				// Home layout: the content row is collapsed to 0 and the header takes all
				// remaining space.
				ContentRow.Height = new System.Windows.GridLength(0);
				HeaderRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);

				Morph.CSContracts.Util.WpfUtil.SetVisibility(true, HomeTab);
				GetNavigator().HideEditorCommands();
			}
			else
			{
				// Only the editor tab refreshes the browser; any other non-home tab still gets the
				// editor layout and resumes the session.
				if (ViewTabs.SelectedItem == EditorTab)
					ItemBrowser.Refresh();

				if (GetSession().IsActive())
				{
					GetSession().Resume();
					ViewTabs.Expand();
				}

				// Editor layout: the header is fixed at 100 and the content row takes the rest.
				HeaderRow.Height = new System.Windows.GridLength(100);
				ContentRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);

				Morph.CSContracts.Util.WpfUtil.SetVisibility(true, ItemEditor);
				GetNavigator().ShowEditorCommands();
			}
		}

		private void StatusPanel_RetryRequested(object s, System.EventArgs e)
		{
			CatalogList.Reload();
		}

		/// <summary>
		/// Notifications are accepted and ignored.
		/// </summary>
		public void HandleMessage(string notification) { }

		public void ActivateEditor()
		{
			ItemEditor.Activate();
		}

		public void DeactivateEditor()
		{
			ItemEditor.Deactivate();
		}

		public static async void OpenItemById(System.Guid id)
		{

			var item = await CatalogService.GetItemAsync(id, true, true, AppContext2.GetConnection());
			// An id that yields no item does nothing.
			if (item != null)
			{
				if (item.IsComputed)
					ComputedItemOpener.Open(item, null, false, AppContext2.GetConnection());
				else
					FileItemOpener.Open(item, false, AppContext2.GetConnection());
			}
		}

		public static void AddCatalogResult(Morph.CSContracts.Catalog.CatalogResultType type, System.Guid? parentId)
		{
			var ci = new Morph.CSContracts.Catalog.CatalogItem(type);
			ci.ParentId = parentId;

			// The first matching check sets the icon, so a dataset type gets "DiskGlyph"; a type
			// matching none keeps whatever icon the constructor gave it.
			if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsDataset(type))
			{
				ci.IconName = "DiskGlyph";
			}
			else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsFile(type))
			{
				ci.IconName = "FileGlyph";
			}
			else if (Morph.CSContracts.Catalog.Results.CatalogResultBase.IsUrl(type))
			{
				ci.IconName = "LinkGlyph";
			}

			CatalogItemAdder.Add(ci, AppContext2.GetConnection());
		}

		public static async void AddItemAsync(System.Guid id)
		{
			var item = await CatalogService.GetItemAsync(id, true, true, AppContext2.GetConnection());
			if (item != null)
			{
				CatalogItemAdder.Add(item, AppContext2.GetConnection());
			}
		}

		public static async void OpenItemAsync(System.Guid id)
		{
			var item = await CatalogService.GetItemAsync(id, true, true, AppContext2.GetConnection());
			if (item != null)
			{
				// Computed items are checked before result type; any result type not listed here
				// is fetched but not opened.
				if (item.IsComputed)
					ComputedItemOpener.Open(item, null, true, AppContext2.GetConnection());
				else if (item.ResultType == Morph.CSContracts.Catalog.CatalogResultType.OAuthFile)
					AppContext2.GetCatalogPage().ShowItem(item);
				else if (item.ResultType == Morph.CSContracts.Catalog.CatalogResultType.Url)
					FileItemOpener.Open(item, true, AppContext2.GetConnection());
				else if (item.ResultType == Morph.CSContracts.Catalog.CatalogResultType.FileFromUpload)
					await CatalogService.OpenUploadedFileAsync(item, AppContext2.GetConnection());
			}
		}

		System.Windows.Input.CommandBindingCollection ICommandHost.CommandBindings
		{
			get { return CommandBindings; }
		}
	}

	#endregion
}
