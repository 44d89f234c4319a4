using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Morph.Controls;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
	#region AnalysisTabControl

	/// <summary>
	/// This is a container for a list of analysis objects.
	/// </summary>
	sealed class AnalysisTabControl : EditableTabControl
	{
		#region Properties                                                              

		Action<Widget> _itemAddedHandler;
		Action _selectionChangedHandler;

		/// <summary>
		/// Get the handler to execute when an analysis object is added.
		/// </summary>
		public Action<Widget> GetItemAddedHandler()
		{
			return _itemAddedHandler;
		}

		/// <summary>
		/// Set the handler to execute when an analysis object is added.
		/// </summary>
		public void SetItemAddedHandler( Action<Widget> e )
		{
			_itemAddedHandler = e;
		}

		/// <summary>
		/// Get the handler that is passed on to the contained widgets for selection changes.
		/// </summary>
		public Action GetSelectionChangedHandler()
		{
			return _selectionChangedHandler;
		}

		/// <summary>
		/// Set the handler that is passed on to the contained widgets for selection changes.
		/// </summary>
		public void SetSelectionChangedHandler( Action e )
		{
			_selectionChangedHandler = e;
		}

		AnalysisView _analysisView;

		/// <summary>
		/// Gets the analysis view represented by this editor.
		/// </summary>
		public AnalysisView GetAnalysisView()
		{
			return _analysisView;
		}

		/// <summary>
		/// Sets the analysis view represented by this editor.
		/// </summary>
		void SetAnalysisView( AnalysisView view )
		{
			_analysisView = view;
		}

		/// <summary>
		/// Gets the analysis objects in this list.
		/// </summary>
		public AnalysisObjectCollection GetAnalysisObjects()
		{
			return GetAnalysisView()?.AnalysisObjects;
		}

		IHostContent _projectContext;

		/// <summary>
		/// Gets the project context to use in executing actions on this control.
		/// </summary>
		public IHostContent GetProjectContext()
		{
			return _projectContext;
		}

		/// <summary>
		/// Sets the project context to use in executing actions on this control.
		/// </summary>
		public void SetProjectContext( IHostContent a )
		{
			_projectContext	= a;
		}

		#endregion
		#region Construction                                                            
		/// <summary>
		/// Create an instance of the indicated type.
		/// </summary>
		public AnalysisTabControl()
			: base( false )
		{
			// The template key comes from the string resource table, so the control has no look
			// until that resource is found; FindResource throws if the key is missing.
			Template = (ControlTemplate) FindResource( StringResources.Get( 1620318989 ) );
			DetachOnHeaderRemove( true );

			// The CurrentChanging handler below only runs while the items view tracks the
			// selection, so this must stay true.
			IsSynchronizedWithCurrentItem = true;

			Items.CurrentChanging += Event_CurrentChanging;
			SetupContextMenu();
		}

		#endregion
		#region Methods - Event Handlers - Misc                                                      

		/// <summary>
		/// Ask to commit the pending edits of the active editor before the current tab changes.
		/// </summary>
		void Event_CurrentChanging( object sender, CurrentChangingEventArgs e )
		{
			// A change that cannot be cancelled cannot be held back, so there is no point asking
			// to commit edits.
			if ( !e.IsCancelable )
			{
				return;
			}

			// GetProjectContext is used without a null check, so the project context must be set
			// before the user can switch tabs.
			if ( !GetProjectContext().HasActiveEditor() )
			{
				return;
			}

			if ( !GetProjectContext().GetActiveEditor().HasChanges() )
			{
				return;
			}

			// The cast assumes the active editor is always a CommandEditorHost; any other editor
			// type throws here.
			bool committed = EditorHelper.CommitChanges( (CommandEditorHost) GetProjectContext().GetActiveEditor(), true );
			ICollectionView view = (ICollectionView) sender;

			// When the commit is refused, both the view change and the selected tab are rolled
			// back, so the tab strip keeps showing the editor that still holds unsaved edits.
			if ( !committed )
			{
				e.Cancel = true;
				SelectedItem = view.CurrentItem;
			}

			// The view is refreshed and focus is restored on both paths, so the tab header matches
			// the current item whether or not the switch went through.
			view.Refresh();
			WpfUtil.FocusSelectedItem( this );
		}

		/// <summary>
		/// Catch the event where the value in an item's key box has been changed.
		/// </summary>
		/// <param name="args"> The change of the item's key. </param>
		protected override void ValidateItemEdit( ChangeEventArgs args )
		{
			base.ValidateItemEdit( args );

			try
			{
				AnalysisObjectWidget e0 = (AnalysisObjectWidget) args.Object;
				AnalysisObject item = e0.GetAnalysisObject();

				// A blank or whitespace-only name is rejected before the duplicate lookup, so an
				// empty key never reaches the collection.
				if ( string.IsNullOrWhiteSpace( args.GetNewKey() ) )
				{
					throw new Exception( Localize( "Name required" ) );
				}

				AnalysisObject aoExisting = GetAnalysisView().AnalysisObjects.FindByKey( args.GetNewKey() );

				// Renaming a tab to its own current name finds the same object, so it is not
				// reported as a duplicate.
				if ( aoExisting != null && aoExisting != item )
				{
					throw new Exception( Localize( "Another analysis object already exists with that name" ) );
				}

				// The collection key changes first, then the object name, then the tab title; if
				// ChangeKey throws, the name and title keep their old values.
				GetAnalysisView().AnalysisObjects.ChangeKey( item, args.GetNewKey() );
				item.Name = args.GetNewKey();
				e0.Title = args.GetNewKey();
			}
			catch ( Exception ex )
			{
				// Any failure cancels the edit, so the header goes back to the old key.
				args.Cancel = true;
				MessageDialogs.ShowError( ex, this );
			}
		}

		/// <summary>
		/// Refresh the cached data in the widgets contained within the panel.
		/// </summary>
		public void RefreshContents()
		{
			// Tabs whose content is not a Widget are skipped, so the cast below always succeeds.
			IEnumerable<AnalysisObjectWidget> ires =
				from n in GetItems()
				let item0 = n.Content as Widget
				where item0 != null
				select n;

			foreach ( AnalysisObjectWidget tile in ires )
			{
				Widget item = (Widget)tile.Content;
				item.RemoveReportCacheReference();
			}
		}

		#endregion
		#region Methods - Context Menu                                                      

		MenuItem _mnuTabsClose;
		ContextMenu _mnuTabs;
		MenuItem _mnuTabsComment;
		MenuItem _mnuTabsMoveDown;
		MenuItem _mnuTabsMoveUp;
		MenuItem _mnuTabsMoveToSeries;

		MenuItem _mnuEditCopy;
		MenuItem _mnuEditPaste;

		MenuItem _mnuDelete;
		MenuItem _mnuAttach;

		/// <summary>
		/// Setup the the menu for this control.
		/// </summary>
		void SetupContextMenu()
		{
			_mnuTabs = new ContextMenu();
			_mnuTabs.Opened += Event__mnuTabs_Opened;
			_mnuTabs.Closed += Event__mnuTabs_Closed;

			_mnuTabsClose = ScrollHostFactory.CreateMenuItem( Localize( "Close Tab" ), Event__mnuTabsClose_Click, null, null );
			_mnuTabs.Items.Add( _mnuTabsClose );

			_mnuTabsComment = ScrollHostFactory.CreateMenuItem( Localize( "Edit Note..." ), Event__mnuTabsComment_Click, null, null );
			_mnuTabs.Items.Add( _mnuTabsComment );

			_mnuTabs.Items.Add(new Separator());
			_mnuTabsMoveUp = ScrollHostFactory.CreateMenuItem( Localize( "Move up" ), Event__mnuTabsMoveUp_Click, null, null );
			_mnuTabs.Items.Add( _mnuTabsMoveUp );
			_mnuTabsMoveDown = ScrollHostFactory.CreateMenuItem( Localize( "Move down" ), Event__mnuTabsMoveDown_Click, null, null );
			_mnuTabs.Items.Add( _mnuTabsMoveDown );
			_mnuTabsMoveToSeries = ScrollHostFactory.CreateMenuItem( Localize( "Move to series index..." ), Event__mnuTabsMoveToSeries_Click, null, null );
			_mnuTabs.Items.Add( _mnuTabsMoveToSeries );

			_mnuTabs.Items.Add(new Separator());
			_mnuAttach = ScrollHostFactory.CreateMenuItem( Localize( "Attach..." ), Event__mnuAttach_Click, null, null );
			_mnuTabs.Items.Add( _mnuAttach );

			_mnuTabs.Items.Add(new Separator());
			_mnuEditCopy = ScrollHostFactory.CreateMenuItem( Localize( "Copy" ), Event__mnuTabsEditCopy_Click, null, null );
			_mnuTabs.Items.Add( _mnuEditCopy );

			_mnuEditPaste = ScrollHostFactory.CreateMenuItem( Localize( "Paste" ), Event__mnuTabsEditPaste_Click, null, null );
			_mnuTabs.Items.Add( _mnuEditPaste );

			_mnuTabs.Items.Add(new Separator());
			// This item is labelled "Separate..." but it calls DeleteSelected.
			_mnuDelete = ScrollHostFactory.CreateMenuItem( Localize( "Separate..." ), (s, e) => DeleteSelected(), null, null );
			_mnuTabs.Items.Add( _mnuDelete );
		}

		void Event__mnuTabs_Opened( object sender, RoutedEventArgs e )
		{
			// Each command is enabled or disabled every time the menu opens, so paste availability
			// reflects the clipboard at that moment.
			_mnuTabsMoveUp.IsEnabled = CanMoveItemBackward();
			_mnuTabsMoveDown.IsEnabled = CanMoveItemForeward();
			_mnuTabsMoveToSeries.IsEnabled = CanMoveItemByIndex();
			_mnuEditPaste.IsEnabled = CanPaste();
			_mnuDelete.IsEnabled = CanRemoveItem();
			_mnuAttach.IsEnabled = CanAttach();
		}

		void Event__mnuTabs_Closed( object sender, RoutedEventArgs e )
		{
			// The menu is shared by every tab, so its placement is reset after each use and the
			// next opening is not anchored to the previous target.
			_mnuTabs.PlacementTarget = null;
			_mnuTabs.Placement = PlacementMode.Mouse;
		}

		/// <summary>
		/// Handle the clicking of the close tab menu item.
		/// </summary>
		void Event__mnuTabsClose_Click( object sender, RoutedEventArgs e )
		{
			CloseSelectedItem();
		}

		/// <summary>
		/// Handle the clicking of the comment menu item.
		/// </summary>
		void Event__mnuTabsComment_Click( object sender, RoutedEventArgs e )
		{
			EditNote();
		}

		/// <summary>
		/// Handle the clicking of the move up menu item.
		/// </summary>
		void Event__mnuTabsMoveUp_Click( object sender, RoutedEventArgs e )
		{
			MoveUp();
		}

		/// <summary>
		/// Handle the clicking of the move down menu item.
		/// </summary>
		void Event__mnuTabsMoveDown_Click( object sender, RoutedEventArgs e )
		{
			MoveDown();
		}

		/// <summary>
		/// Handle the clicking of the reorder menu item.
		/// </summary>
		void Event__mnuTabsMoveToSeries_Click( object sender, RoutedEventArgs e )
		{
			EditOrder();
		}

		/// <summary>
		/// Handle the clicking of the "Copy" context menu item.
		/// </summary>
		void Event__mnuTabsEditCopy_Click( object sender, RoutedEventArgs e )
		{
			CopySelected();
		}

		/// <summary>
		/// Handle the clicking of the "Paste" context menu item.
		/// </summary>
		void Event__mnuTabsEditPaste_Click( object sender, RoutedEventArgs e )
		{
			PasteObject();
		}

		/// <summary>
		/// Handle the clicking of the attach context menu item.
		/// </summary>
		void Event__mnuAttach_Click( object sender, RoutedEventArgs e )
		{
			Attach();
		}

		/// <summary>
		/// Handle the moving of the indicated item to a new location within the enclosing collection.
		/// <param name="e"> The item that has been moved. </param>
		/// <param name="oldIndex"> The old index of the item that has been moved. </param>
		/// <param name="newIndex"> The new index of the item that has been moved. </param>
		/// </summary>
		protected override void OnItemReordered( TabControlEx.TabItemEx e, int oldIndex, int newIndex )
		{
			// The base class has already moved the tab, so only the model needs to follow the new
			// index. A failure is logged rather than shown, which can leave the tab order and the
			// model order different.
			base.OnItemReordered( e, oldIndex, newIndex );

			try
			{
				AnalysisObject ao0 = ( (AnalysisObjectWidget) e ).GetAnalysisObject();
				GetAnalysisView().AnalysisObjects.MoveItem(ao0, newIndex);
			}
			catch ( Exception ex )
			{
				AppContext2.LogError( ex, StringResources.Get( 1620321779 ) );
			}
		}

		/// <summary>
		/// Move the currently selected analysis object up by one position.
		/// </summary>
		public void MoveUp()
		{
			try
			{
				AnalysisObjectWidget ao = GetSelectedItem();
				AnalysisObject ao0 = ao.GetAnalysisObject();

				// At the first tab this gives -1; MoveItem then throws, and the exception is only
				// logged.
				int ires = SelectedIndex - 1;
				GetAnalysisView().AnalysisObjects.MoveItem( ao0, ires );
				// The model moves before the tab so that a rejected index leaves both unchanged.
				MoveItem( ao, ires );
				SetSelectedItem( ao );
			}
			catch ( Exception ex )
			{
				AppContext2.LogError( ex, StringResources.Get( 1620321762 ) );
			}
		}

		/// <summary>
		/// Move the currently selected analysis object down by one position.
		/// </summary>
		public void MoveDown()
		{
			try
			{
				AnalysisObjectWidget ao = GetSelectedItem();
				AnalysisObject ao0 = ao.GetAnalysisObject();

				// At the last tab this gives an index past the end, which the catch below logs.
				int ires = SelectedIndex + 1;
				GetAnalysisView().AnalysisObjects.MoveItem( ao0, ires );
				MoveItem( ao, ires );
				SetSelectedItem( ao );
			}
			catch ( Exception ex )
			{
				AppContext2.LogError( ex, StringResources.Get( 1620321686 ) );
			}
		}

		#endregion
		#region Methods - Context Menu - Implementations                                                      

		/// <summary>
		/// Get the analysis object that is selected.
		/// </summary>
		public AnalysisObject GetSelectedObject()
		{
			return GetSelectedItem()?.GetAnalysisObject();
		}

		/// <summary>
		/// Determine whether an analysis object is selected.
		/// </summary>
		public bool HasSelection()
		{
			return GetSelectedObject() != null;
		}

		/// <summary>
		/// Determine whether an analysis object can be pasted.
		/// </summary>
		public bool CanPaste()
		{
			return Clipboard.ContainsData( StringResources.Get( 1620321710 ) );
		}

		/// <summary>
		/// Let the user edit the order of the analysis objects.
		/// </summary>
		void EditOrder()
		{
			// The dialog edits a copy, so cancelling or leaving the order unchanged has no effect
			// on the view.
			AnalysisObjectCollection order = new AnalysisObjectCollection( GetAnalysisObjects() );

			ListEditorDialog<AnalysisObject>.Show(
				  order
				, StringResources.Get( 1620348514 )
				, null
				, Localize( StringResources.Get( 1620321723 ) )
				, null
				, null
				, Window.GetWindow( this )
			);

			// The view's collection and the tabs are replaced only when the order actually
			// differs, so OrderChanged fires only for real changes.
			if ( !order.SequenceEqual( GetAnalysisObjects() ) )
			{
				GetAnalysisView().AnalysisObjects = order;
				RebuildItems();
				OnOrderChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Copy the selected analysis object into the clipboard.
		/// </summary>
		public void CopySelected()
		{
			if ( !HasSelection() )
			{
				return;
			}

			try
			{
				XDocument xdoc = new XDocument();
				// The root element is named after the runtime type name, which PasteObject passes
				// to AnalysisObject.Create to rebuild the object.
				xdoc.Add( GetSelectedObject().Save( GetSelectedObject().GetType().Name ) );
				string xmlClipboard = xdoc.ToString();

				TextExporter.SetClipboardData( StringResources.Get( 1620321710 ), xmlClipboard, null );
			}
			catch ( Exception pException )
			{
				ErrorLogger.WriteToErrorLog( pException, "Unable to store AnalysisObject within clipboard: " + GetSelectedObject().TypeName );
				MessageDialogs.ShowError( pException, Localize( StringResources.Get( 1620321651 ) ), this );
			}
		}

		/// <summary>
		/// Paste the analysis object contained within the clipboard into this analysis view.
		/// </summary>
		public bool PasteObject()
		{
			if ( !CanPaste() )
			{
				return false;
			}

			try
			{
				XDocument xdoc = XDocument.Parse( Clipboard.GetData( StringResources.Get( 1620321710 ) ).ToString() );

				// Create can return null for an unknown type name; in that case nothing is added
				// and the method returns false.
				AnalysisObject item = AnalysisObject.Create( xdoc.Root.Name.LocalName );

				if ( item != null )
				{
					item.Read( xdoc.Root );
					item.ReadReferences();

					// A pasted copy whose name is already taken gets a new name before it is
					// added, so keys stay unique.
					item.Name = ModuleHelper.HandleDuplicate( item.Name, GetAnalysisView().AnalysisObjects.Names, false );
					GetAnalysisView().AnalysisObjects.Add( item );

					Widget widget = null;

					AnalysisCrossTable cross = item as AnalysisCrossTable;

					// An object that is neither a cross table nor a chart is added to the view but
					// gets no tab, and it is still reported as pasted.
					if ( cross != null )
					{
						widget = InsertTile( cross );
					}
					else
					{
						AnalysisChart chart = item as AnalysisChart;

						if ( chart != null )
						{
							widget = InsertTile( chart );
						}
					}
					
					WpfUtil.Refresh( this );

					if ( widget != null )
					{
						var registry = GetItemAddedHandler();
						registry?.Invoke( widget );

						// New tabs are inserted at the end, so the last item is the one just
						// added.
						SelectedItem = Items[Items.Count - 1];
					}

					return true;
				}
			}
			catch ( Exception pException )
			{
				ErrorLogger.WriteToErrorLog( pException, null );
				MessageDialogs.ShowError( pException, Localize( StringResources.Get( 1620321565 ) ), this );
			}

			return false;
		}

		#endregion
		#region AnalysisTabControl.Items                                                              

		/// <summary>
		/// Add and start up a new AnalysisCrossTable tab editor.
		/// </summary>
		/// <returns> The crosstab that was created. </returns>
		public ResultSource AddCrossTable()
		{
			AnalysisCrossTable table = new AnalysisCrossTable();
			// The default name is made unique among the existing objects, starting from the
			// localized "CrossTab".
			table.Name = ModuleHelper.GetUniqueName( GetAnalysisView().AnalysisObjects, Localize( "CrossTab" ) );

			AnalysisCrossTable xdoc = table;
			GetAnalysisView().AnalysisObjects.Add(xdoc);

			ResultSource result = InsertTile(xdoc);
			WpfUtil.Refresh( this );

			var registry = GetItemAddedHandler();
			registry?.Invoke( result );

			// The new tab is selected only after the added-handler has run on the widget.
			SelectedItem = Items[Items.Count - 1];

			return result;
		}

		ResultSource InsertTile( AnalysisCrossTable table )
		{
			ResultSource analysisObjectTile = new ResultSource( table ) { Margin = new Thickness( 0, 0, 0, 5 ) };

			analysisObjectTile.SetSelectionChangedHandler( GetSelectionChangedHandler() );
			analysisObjectTile.SetProjectContext( GetProjectContext() );

			ResultSource result = analysisObjectTile;

			InsertTile(table, result);
			return result;
		}

		/// <summary>
		/// Add and start up a new AnalysisChart tab editor.
		/// </summary>
		public IAnalysisContext AddChart()
		{
			AnalysisChart chart = new AnalysisChart();
			chart.Name = ModuleHelper.GetUniqueName( GetAnalysisView().AnalysisObjects, Localize( "Chart" ) );

			AnalysisChart item = chart;
			GetAnalysisView().AnalysisObjects.Add( item );

			IAnalysisContext result = InsertTile( item );
			WpfUtil.Refresh( this );

			var registry = GetItemAddedHandler();
			registry?.Invoke( result );

			SelectedItem = Items[Items.Count - 1];

			return result;
		}

		IAnalysisContext InsertTile( AnalysisChart chart )
		{
			var res = new IAnalysisContext( chart );
			res.Margin = new Thickness( 0, 0, 0, 5 );
			res.SetSelectionChangedHandler( GetSelectionChangedHandler() );
			res.SetProjectContext( GetProjectContext() );

			IAnalysisContext analysisChartTile = res;
			InsertTile( chart, analysisChartTile );

			return analysisChartTile;
		}

		AnalysisObjectWidget InsertTile( AnalysisObject analysisObject, Widget widget )
		{
			var tile = new AnalysisObjectWidget( analysisObject, widget, _mnuTabs );

			InsertItem( tile, -1, true );

			return tile;
		}

		/// <summary>
		/// Deletes the selected analysis object.
		/// </summary>
		public void DeleteSelected()
		{
			if ( !CanRemoveItem() )
			{
				return;
			}

			if ( !MessageDialogs.Confirm( string.Format( Localize( StringResources.Get( 1620321492 ) ), GetSelectedObject().TypeName ), null ) )
			{
				return;
			}

			GetAnalysisView().AnalysisObjects.Remove( GetSelectedObject() );
			RemoveCurrentItem();
		}

		public void SelectObject( AnalysisObject ao )
		{
			SetSelectedItem( FindItem( ao ) );
		}

		public Widget GetSelectedContent()
		{
			return GetSelectedItem()?.GetWidget();
		}

		public AnalysisObjectWidget GetSelectedItem()
		{
			return GetCurrentItem() as AnalysisObjectWidget;
		}

		public void SetSelectedItem( AnalysisObjectWidget item )
		{
			if ( SelectedItem != item )
			{
				SelectedItem = item;
			}
		}

		public List<AnalysisObjectWidget> GetItems()
		{
			return GetTabItems().Cast<AnalysisObjectWidget>().ToList();
		}

		/// <summary>
		/// Find the tab item that shows the indicated analysis object.
		/// </summary>
		public AnalysisObjectWidget FindItem( AnalysisObject analysisObject )
		{
			// SingleOrDefault throws if two tabs show the same object; the rules here keep each
			// object in one tab.
			return GetItems().SingleOrDefault( n => n.GetAnalysisObject() == analysisObject );
		}

		#endregion
		#region Methods - Misc                                                             

		/// <summary>
		/// Start up this control.
		/// </summary>
		/// <param name="analysisView"> The analysis view whose objects are shown in this control. </param>
		public void LoadAnalysisView( AnalysisView analysisView )
		{
			// Tabs are added for objects in collection order, so tab indices match model indices;
			// objects of other types get no tab.
			FreezeDrawing();

			SetAnalysisView( analysisView );

			foreach ( AnalysisObject ao in analysisView.AnalysisObjects )
			{
				AnalysisCrossTable cross = ao as AnalysisCrossTable;

				if ( cross != null )
				{
					InsertTile( cross );
				}
				else
				{
					AnalysisChart chart = ao as AnalysisChart;

					if ( chart != null )
					{
						InsertTile( chart );
					}
				}
			}

			if ( analysisView.SelectedAnalysisObject != null )
			{
				SelectedItem = FindItem( analysisView.SelectedAnalysisObject );
			}

			// If the saved selection is missing or has no tab, the first tab is shown instead.
			if ( SelectedItem == null && Items.Count > 0 )
			{
				SelectedItem = Items[0];
			}

			WpfUtil.Refresh( this );
		}


		/// <summary>
		/// Reorganize the display order within the tab control such that it matches the order that
		/// the display objects occur within the analysis object collection.
		/// </summary>
		public void RebuildItems()
		{
			List<AnalysisObjectWidget> widgetList = GetItems();

			Dictionary<AnalysisObject, AnalysisObjectWidget> widgetCache = new Dictionary<AnalysisObject, AnalysisObjectWidget>();

			for ( int i = 0 ; i <= widgetList.Count - 1 ; i++ )
			{
				// Add throws if two tabs share an object, and the lookup below throws if an object
				// has no tab; every object in the collection must have exactly one tab.
				widgetCache.Add( widgetList[i].GetAnalysisObject(), widgetList[i] );
			}

			AnalysisObjectWidget curWidget = GetSelectedItem();

			Items.Clear();
			for ( int i = 0 ; i <= GetAnalysisView().AnalysisObjects.Count - 1 ; i++ )
			{
				Items.Add( widgetCache[GetAnalysisView().AnalysisObjects[i]] );
			}

			// Items.Clear drops the selection, so the previous tab is selected again after the
			// rebuild.
			SetSelectedItem( curWidget );
		}

		#endregion
		#region Methods - Mutators                                                              

		/// <summary>
		/// Handle a request to edit a note on the current analysis object.
		/// </summary>
		public void EditNote()
		{
			if ( GetSelectedObject() == null )
			{
				return;
			}

			string str = GetSelectedObject().Note;
			if ( InputDialog.EditText( ref str, Localize( "Edit Note" ), 1000, false, true, null, null, Window.GetWindow( this ) ) )
			{
				// The note is trimmed before comparing, so a change made only of whitespace does
				// not raise NoteChanged.
				str = str.Trim();
				if ( GetSelectedObject().Note != str)
				{
					GetSelectedObject().Note = str;
					OnNoteChanged( EventArgs.Empty );
				}
			}
		}

		#endregion
		#region Events                                                              

		/// <summary>
		/// Raised when the order of the analysis objects has been edited.
		/// </summary>
		public event EventHandler OrderChanged;

		/// <summary>
		/// Raised when the note of an analysis object has been edited.
		/// </summary>
		public event EventHandler NoteChanged;

		protected void OnOrderChanged( EventArgs e )
		{
			OrderChanged?.Invoke( this, e );
		}

		protected void OnNoteChanged( EventArgs e )
		{
			NoteChanged?.Invoke( this, e );
		}

		/// <summary>
		/// Localize the indicated text for this control.
		/// </summary>
		protected string Localize( string text )
		{
			// Callers always get a non-null string, so a missing translation shows as empty text.
			return Localizer.Localize( this, text ) ?? string.Empty;
		}

		#endregion
	}

	#endregion
}
