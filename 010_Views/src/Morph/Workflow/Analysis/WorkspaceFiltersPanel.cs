using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Filters;
using Morph.FSContracts;
using Morph.Workflow.Workspace;
using Morph.Workflow.WorkArea;
using Views;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Morph.Workflow.Analysis
{
	/// <summary>
	/// Filter panel bound to one WorkspaceTableControl. Every filter change, added filter or picked
	/// value marks the workspace project as modified.
	/// </summary>
	class WorkspaceFiltersPanel : FiltersPanel
	{
		public WorkspaceFiltersPanel() : base()
		{
			NoDataMessage = Localize( nameof(Strings.Label_YouMustChooseADataset) );
			NoFiltersText = Localize( nameof(Strings.Label_NoFilters) );

			CanAddFiltersCallback = () => this.CanAddFilters;
			CanRemoveFiltersCallback = () => this.CanRemoveFilters;
			AddFiltersCallback = this.AddFilters;
			RemoveFiltersCallback = this.RemoveFilters;

			CanShowTableMetadataCallback = () => this.CanShowTableMetadata;
			ShowTableMetadataCallback = this.ShowTableMetadata;

			InitializeContextMenu();
		}


		#region PANEL

		WorkspaceTableControl       _tblCtl;
		public const string AddActionCommandName = "AddAction";
		MenuItem                    _mnuAddAction;
		WorkAreaControl WorkArea
			=> _tblCtl.WorkArea;

		/// <summary>
		/// A null control leaves the panel unbound. Every member checks _tblCtl before using it.
		/// The dataset is loaded first, then the filters stored on the analysis view are restored
		/// onto it.
		/// </summary>
		public async Task Initialize( WorkspaceTableControl tblCtl )
		{
			_tblCtl = tblCtl;

			if( tblCtl != null )
			{
				_tblCtl.TableView.ColumnsDragStartingCallback = this.HandleColumnsDragStarting;
				_tblCtl.TableView.ColumnsDragCompletedCallback = this.HandleColumnsDragCompleted;
				_tblCtl.TableView.OverrideColumnDoubleClickCallback = this.HandleColumnDoubleClick;

				await this.Update();
				await this.SetFilters
				(
					_tblCtl.Table.AnalysisView.Filters
				);
			}
		}

		/// <summary>
		/// Runs only when an action is active. Failures are reported through the global handler and
		/// not rethrown.
		/// </summary>
		public async Task Update()
		{
			try
			{
				if( _tblCtl?.ActiveAction != null )
				{
					var ds = this.GetActiveDataset();
					await this.SetDataset( ds );
				}
			}
			catch( Exception ex )
			{
				Global.HandleException( ex, Localize( ResourceStrings.ResolveString( 548422873 ) ), null );
			}
		}

		/// <summary>
		/// Writes the panel's filters back to the analysis view. This is skipped while the panel is
		/// unavailable.
		/// </summary>
		public void ApplyFilters()
		{
			if( _tblCtl != null && !IsUnavailable )
				_tblCtl.Table.AnalysisView.Filters = this.GetFilters( false );
		}

		/// <summary>
		/// Filters are saved before the table is detached. The override dataset and callbacks are
		/// then cleared so the table shows its own data and no longer calls into this panel.
		/// </summary>
		public override void Close()
		{
			ApplyFilters();

			if( _tblCtl != null )
			{
				_tblCtl.OverrideDataset = null;
				_tblCtl.TableView.ColumnsDragStartingCallback = null;
				_tblCtl.TableView.ColumnsDragCompletedCallback = null;
				_tblCtl.TableView.OverrideColumnDoubleClickCallback = null;
				_tblCtl.Refresh();
			}

			base.Close();
		}

		protected override void OnDataChanged( IDataset ds )
		{
			this.ShowData( ds );

			base.OnDataChanged( ds );
		}

		protected override void OnFiltersChanged( EventArgs e )
		{
			this.WorkArea.Project.IsChanged = true;

			base.OnFiltersChanged( e );
		}

		protected override void OnFilterPropertiesChanged( EventArgs e )
		{
			this.WorkArea.Project.IsChanged = true;

			base.OnFilterPropertiesChanged( e );
		}

		Dataset                     GetActiveDataset()
			=> _tblCtl?.ActiveAction?.FirstOutput.Dataset;



		void                        ShowData( IDataset ds )
		{
			if( _tblCtl == null )
				return;

			// Only a projection replaces the table's contents. The empty-result message appears
			// only when more than one filter is combined.
			if( ds is DatasetProjection )
			{
				_tblCtl.OverrideDataset = ds;
				_tblCtl.EmptyOverrideDatasetMessage = HasMultipleFilters ? Localize( nameof(Strings.Label_NoValuesForFilters) ) : string.Empty;
			}
			else _tblCtl.OverrideDataset = null;

			_tblCtl.Refresh();
			this.WorkArea.UpdateSelectionBar( _tblCtl );
		}

		/// <summary>
		/// Ctrl+double-click adds or selects a filter for that column. Returning false leaves the
		/// default double-click behaviour in place.
		/// </summary>
		async Task<bool>             HandleColumnDoubleClick( int col )
		{
			if
			(
				_tblCtl != null
				&&
				System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control
			)
			{
				await this.AddOrSelect( _tblCtl.TableView.DataGrid.Columns[ col ].Name );
				this.WorkArea.Project.IsChanged = true;

				return true;
			}
			else return false;
		}

		void                        HandleColumnsDragStarting()
		{
			if( _tblCtl != null )
				this.ShowAdditionDropZone
				(
					_tblCtl.TableView.DataGrid.GetAllColumns().Count() > 1
				);
		}

		void                        HandleColumnsDragCompleted()
		{
			this.HideAdditionDropZone();
		}

		/// <summary>
		/// Turns the selected filter into processing steps. The filter is removed only when it
		/// yields at least one action; otherwise nothing changes.
		/// </summary>
		void                        AddAction()
		{
			if( this.SelectedFilterControl != null )
			{
				var actions = this.SelectedFilterControl.ToActions();
				if( !actions.IsListNullOrEmpty() )
				{
					this.RemoveFilter( this.SelectedFilterControl );
					ActionAccelerator.AddAndRun( actions );
				}
			}
		}

		public override async Task<bool>   AddOrSelectValue( string columnName, int column, int row, bool invertSelection )
		{
			// Negative cell coordinates or a missing facet service give false without calling the
			// base class.
			if( this.FacetService != null && column >= 0 && row >= 0 )
			{
				if( await base.AddOrSelectValue( columnName, column, row, invertSelection ) )
				{
					this.WorkArea.Project.IsChanged = true;
					return true;
				}
			}

			return false;
		}

		public override bool        RemoveAllFilters()
		{
			if( base.RemoveAllFilters() )
			{
				this.WorkArea.Project.IsChanged = true;
				return true;
			}
			else return false;
		}

		#endregion //PANEL




		#region COMMAND MANAGEMENT

		protected override void     InitializeCommands()
		{
			base.InitializeCommands();

			CommandManager.RegisterCommand( AddActionCommandName, _mnuAddAction );
		}

		protected override bool     CanExecuteCommand( string commandName )
		{
			if( commandName == AddActionCommandName )
				return this.CanAddAction;

			else return base.CanExecuteCommand( commandName );
		}

		protected override void     ExecuteCommand( string commandName )
		{
			if( commandName == AddActionCommandName )
				this.AddAction();

			else base.ExecuteCommand( commandName );
		}

		#endregion //COMMAND MANAGEMENT




		#region CONTEXT MENU

		void            InitializeContextMenu()
		{
			_mnuAddAction = ControlFactory.CreateMenuItem
			(
				Localize( nameof(Strings.MenuItem_AddAction) ),
				null,
				null,
				null,
				null
			);


			// The new item goes at the top, with a separator after it, ahead of the inherited
			// entries.
			_cmnuFilter.Items.Insert( 0, _mnuAddAction );
			_cmnuFilter.Items.Insert( 1, new System.Windows.Controls.Separator() );
		}

		bool    CanAddAction
		{
			get
			{
				// This is a hard cast, so a placement target of any other type throws.
				var fc = ((FilterFacetHeader)FilterControlContextMenu.PlacementTarget)?.GetFilterControl();
				if( fc == null )
					return false;
				else
					return fc.CanAddAction;
			}
		}


		#endregion //CONTEXT MENU




		#region FILTER PANEL COMMANDS

		public bool CanAddFilters
			=> CanShowTableMetadata;

		public bool CanRemoveFilters
			=> HasFilters;

		public async Task   AddFilters()
		{
			if( this.CanAddFilters )
			{
				// Dataset fields come first. Filtered columns missing from the dataset are
				// appended once each, so those filters can still be chosen.
				var colNames = this.GetActiveDataset().FieldNames.ToList();
				foreach( var col in this.ColumnNamesDistinct )
					if( !colNames.Contains( col ) )
						colNames.Add( col );

				if( FacetSelectionDialog.SelectNames( colNames, out var defaultColumnNames, out var filterFacetType, Window.GetWindow( this ) ) )
				{
					// A layout without the filters switches to one that shows them.
					// Other layouts are left as they are.
					this.WorkArea.ShowFiltersPanel();

					var newFilterId = await this.AddFilters( defaultColumnNames, filterFacetType );
					if( newFilterId.HasValue )
						this.SelectFilter( newFilterId.Value );
					this.WorkArea.Project.IsChanged = true;
				}
			}
		}

		public void     RemoveFilters()
		{
			if( this.CanRemoveFilters && TagSelectionDialog.TrySelectTags( this.GetFilterInfos(), out List<FilterColumn> filterInfos, Window.GetWindow( this ) ) )
				this.RemoveFilters( filterInfos );
		}

		public bool CanShowTableMetadata
		{
			get
			{
				if( _tblCtl != null )
				{
					var colNames = this.GetActiveDataset();
					return colNames != null && colNames.Width > 0;
				}
				else return false;
			}
		}

		/// <summary>
		/// This is async void, so callers cannot await it or catch its exceptions.
		/// </summary>
		public async void  ShowTableMetadata()
		{
			if( this.CanShowTableMetadata )
			{
				var col = this.ColumnNamesDistinct;
				var originalCol = this.ColumnNamesDistinct.ToList();

				if( TableMetadataDialog.ShowTableMetadataDialog( GetActiveDataset(), ref col, out var defaultColumnNames, Global.Configuration.TableMetadataDialogLocationAndSize, Window.GetWindow( this ) ) )
				{
					// A snapshot is compared because the dialog may replace the list. Filters are
					// reset, and the project marked, only when something actually changed.
					bool switchToFilterPanel = !col.SequenceEqual( originalCol );
					if( switchToFilterPanel )
						await this.SetFilters( col );

					if( defaultColumnNames != null )
						await this.AddOrSelect( defaultColumnNames );

					if( switchToFilterPanel || defaultColumnNames != null )
						this.WorkArea.Project.IsChanged = true;
				}
			}
		}

		#endregion //FILTER PANEL COMMANDS
	}
}
