/*
 * Lists the report tables of one ReportPage as a scrollable two-column grid, with a select button
 * and a delete button for each table and a delete-page button at the bottom. The page is given
 * through SetReportPage, and Refresh rebuilds every child and row from it. Both buttons of a row
 * carry the table object in their Tag, so the click handlers read it back from the sender. The
 * handlers act through the model and designer. Deleting a table calls Refresh again, so the grid
 * is rebuilt after each change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Morph.Controls;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;


namespace App.Dialogs
{
	internal sealed class ReportTablePanel: ActionPageBase
	{
		public ReportTablePanel()
		{
			// Column 0 takes the remaining width for the table buttons. Column 1 sizes to its
			// content for the small delete buttons.
			_mainGrid = new Grid { Margin = new Thickness( 10, 10, 10, 0 ) };
			WpfUtil.AddGridColumns( _mainGrid, new GridLength( 1, GridUnitType.Star ), GridLength.Auto );

			var scroller = ControlFactory.Scroller(
				_mainGrid,
				false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null );
			Content = scroller;
		}



		public ReportPage GetReportPage()
		{
			return _reportPage;
		}
		public void SetReportPage( ReportPage value )
		{
			_reportPage = value;
		}



// IMPLEMENTATION...
		public override void Refresh()
		{
			// Without a page, nothing is cleared, so any controls from an earlier Refresh stay on
			// screen.
			if( GetReportPage() == null )
			{
				return;
			}

			// ... Clear layout canvas
			_mainGrid.Children.Clear();
			// Row definitions are cleared together with the children, because each rebuild adds
			// its rows again and would otherwise leave empty rows behind.
			_mainGrid.RowDefinitions.Clear();

			// TABLES
			if( GetReportPage().HasReportTables )
			{
				// Tables are sorted by DisplayName, so the row order does not depend on the order
				// in the page's collection.
				var sortedReportTables = GetReportPage().ReportTables.OrderBy( t => t.DisplayName );
				foreach( var table in sortedReportTables )
				{
					WpfUtil.AddGridRow( _mainGrid );

					// The table object is passed as the button's tag. ReportTableClick and
					// TableButtons rely on that tag to find the table again.
					var tableBtn = ControlFactory.Button(
						table.DisplayName,
						ReportObjectTypeNameToImage( table.ObjectTypeName ),
						null, 35, 24, 24,
						new Thickness( 5, 2, 5, 2 ),
						new Thickness( 3 ),
						HorizontalAlignment.Stretch, VerticalAlignment.Center,
						null, Orientation.Horizontal,
						table, ReportTableClick );
					tableBtn.ToolTip = table.DisplayName;
					// The button is placed in column 0 of the row just added.
					WpfUtil.AddToGrid( tableBtn, _mainGrid, 0, -1, 1, 1 );

					var deleteBtn = ControlFactory.ImageButton(
						ResourceKeys.GetImage( StringTable.Get( 1113209075 ) ),
						Translate( StringTable.Get( 1113075791 ) ),
						null, null, 16, 16,
						null, null, null, true,
						HorizontalAlignment.Center, VerticalAlignment.Center,
						null, table, DeleteReportTableClick );
					// The delete button sits in column 1 of the same row as its table button.
					WpfUtil.AddToGrid( deleteBtn, _mainGrid, 1, -1, 1, 1 );
				}
			}
			else
			{
				WpfUtil.AddGridRow( _mainGrid );
				// With no tables, a single label spans both columns.
				WpfUtil.AddToGrid(
					ControlFactory.Label( Translate( StringTable.Get( 1113075805 ) ),
						new Thickness( 10, 5, 10, 5 ), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null ),
					_mainGrid, 0, -1, 2, 1 );
			}


			// BOTTOM BUTTONS
			_deleteBtn = ControlFactory.Button(
				Translate( StringTable.Get( 1113063446 ) ),
				ResourceKeys.GetImage( StringTable.Get( 1113224311 ) ),
				null, null, 16, 16,
				new Thickness( 0, 10, 5, 0 ),
				new Thickness( 10, 3, 10, 3 ),
				HorizontalAlignment.Center, VerticalAlignment.Center,
				StringTable.Get( 1113198510 ), Orientation.Horizontal,
				null, DeletePageClick );
			// The delete-page button is rebuilt on every Refresh and always takes the last row,
			// spanning both columns.
			_deleteBtn.ButtonGroup = 3;
			WpfUtil.AddGridRow( _mainGrid );
			WpfUtil.AddToGrid( _deleteBtn, _mainGrid, 0, -1, 2, 1 );
		}



		public override void SetInitialFocus()
		{
			// Focus waits for Loaded, because the table buttons can only take focus once the panel
			// is loaded.
			Loaded += FirstButtonLoaded;
		}



		System.Collections.Generic.List<System.Windows.Controls.Button> TableButtons()
		{
			// Picks Button children whose Tag is a ReportObject. This excludes the bottom button,
			// whose tag is null.
			return _mainGrid.Children.OfType<System.Windows.Controls.Button>().Where( b => b.Tag is ReportObject ).ToList();
		}

		void ReportTableClick( object sender, RoutedEventArgs e )
		{
			var btn = (System.Windows.Controls.Button)sender;
			var tableObj = (ReportObject)btn.Tag;
			// Clicking a table that is not selected selects it; clicking the selected table again
			// clears the designer selection, so the button acts as a toggle.
			if( this.Model().SelectedObject() != tableObj )
			{
				this.Model().SetSelectedObject( tableObj );
			}
			else
			{
				this.Designer().ClearSelection();
			}
		}
		void DeleteReportTableClick( object sender, RoutedEventArgs e )
		{
			var imageButton = (ImageButton)sender;
			var tableObj = (ReportObject)imageButton.Tag;
			// After deleting, Refresh rebuilds the grid so the deleted table's row disappears.
			this.Model().DeleteReportTable( tableObj );
			Refresh();
		}
		void DeletePageClick( object sender, RoutedEventArgs e )
		{
			this.Model().DeleteReportPage( null );
		}



		/// <summary>
		/// Maps three known object type names to images. A null, empty or unrecognised name returns
		/// null, so that table's button is built without an image.
		/// </summary>
		ImageSource ReportObjectTypeNameToImage( string typeName )
		{
			if( !string.IsNullOrEmpty( typeName ) )
			{
				if( typeName == StringTable.Get( 1113246843 ) )
				{
					return ResourceKeys.GetImage( StringTable.Get( 1113076183 ) );
				}
				if( typeName == StringTable.Get( 1113079498 ) )
				{
					return ResourceKeys.GetImage( StringTable.Get( 1113076001 ) );
				}
				if( typeName == StringTable.Get( 1113076166 ) )
				{
					return ResourceKeys.GetImage( StringTable.Get( 1113076027 ) );
				}
			}
			return null;
		}



		void FirstButtonLoaded( object sender, RoutedEventArgs e )
		{
			var btns = TableButtons();
			// With no table buttons, such as on a page with no tables, no control gets focus.
			if( CollectionChecks.HasItems( btns ) )
			{
				btns.First().Focus();
			}
		}



//// MEMBER VARIABLES...
		ReportPage _reportPage;
		/// <summary>
		/// The same grid is reused for every rebuild, so it is created once in the constructor.
		/// </summary>
		readonly Grid _mainGrid;
		ImageTextControl _deleteBtn;
	}
}
