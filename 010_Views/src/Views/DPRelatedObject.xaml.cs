/*
 * Hosts a report item editor inside a panel and keeps the preview area sized to fit. SetReportItem
 * installs the editor as the preview content and fills the image, title and description from it.
 * It then initializes the editor and loads its relations, and it fills the link and type label
 * when the model object is a ReportModelObject. UpdatePreviewHeight runs on load, on resize, after
 * SetReportItem and from OnLoaded, and caps the preview at the height left over by the other
 * elements. The click handlers open the linked object, close the related-object panel, show the
 * report or return to the explorer.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Util;
using Morph.CSContracts.Reporting;

namespace Views
{
	/// <summary>
	/// Interaction logic for DPRelatedObject.xaml
	/// </summary>
	internal sealed partial class ReportObjectView : ProjectPanelBase
	{
		public ReportObjectView( )
		{
			InitializeComponent( );

			Loaded += ( s, e ) =>
			{
				UpdatePreviewHeight( );
			};

			SizeChanged += ( s, e ) =>
			{
				UpdatePreviewHeight( );
			};
		}

		public EditorBase GetReportItem( )
		{
			return (EditorBase)ReportPreview.Content;
		}

		public void SetReportItem( EditorBase relObj )
		{
			// A null item leaves the current content and labels unchanged.
			if ( relObj == null )
				return;

			ReportPreview.Content = relObj;

			ReportImage.Source   = relObj.GetPreviewImage( );
			TitleText.Text       = relObj.GetProjectName( );
			DescriptionText.Text = relObj.GetRelatedTypeAsDisplayStr( );

			relObj.Init( this );
			relObj.LoadRels( );

			// The model object's type decides the label, tooltip, icon, visibility of the type
			// text, and whether the link is filled.
			var isrro = GetReportItem( ).GetModelObject( ) is ReportModelObject;
			ModelTypeIcon.LabelText = isrro ? ResourceStrings.Lookup( 1419688675 ) : ResourceStrings.Lookup( 1419669537 );
			ModelTypeIcon.ToolTip = ModelTypeIcon.LabelText;
			ModelTypeIcon.Image = isrro ? AppServices.GetImage( ResourceStrings.Lookup( 1419688675 ) ) : AppServices.GetImage( ResourceStrings.Lookup( 1419669537 ) );
			WpfUtil.SetVisibility( isrro, ModelTypeText );
			if( isrro )
			{
				ReportModelObject rmo = (ReportModelObject)GetReportItem( ).GetModelObject( );
				// The link's inlines are replaced on each call, so the link shows only the current
				// item's name.
				ObjectLink.Inlines.Clear( );
				ObjectLink.Inlines.Add( ((Morph.CSContracts.Reporting.ReportObject)rmo).DisplayName );
				ObjectLink.Tag = rmo;
			}

			// The action button is visible only when the item reports a model item.
			WpfUtil.SetVisibility( GetReportItem( ).HasModelItem( ), ActionButton );

			UpdatePreviewHeight( );
		}

		public void UpdatePreviewHeight( )
		{
			// Before layout, ActualHeight is 0, and with no item there is nothing to size, so the
			// method returns early; the Loaded and SizeChanged handlers call it again later.
			if ( this.ActualHeight <= 0 || GetReportItem( ) == null )
				return;

			// For example, with a panel 600 high, a content grid of 300 and icons of 32 and 24,
			// adding 55 gives 600 - 411 = 189.
			double maxHeight = this.ActualHeight - ( 
				ContentGrid.ActualHeight +
				HeaderIcon.Height +
				ModelTypeIcon.Height +
				55 //some margin, paddings of the scroller, arbitrary mg
				); 

			// UpdateLayout is forced so that DesiredSize reflects the item's current content; 2 is
			// added to the measured height.
			GetReportItem( ).UpdateLayout( );
			double desiredHeight = GetReportItem( ).DesiredSize.Height + 2;
			// When the fixed parts are taller than the panel, the negative remainder is clamped to
			// 0, because WPF rejects a negative Height.
			if ( maxHeight < 0 )
				maxHeight = 0;

			// Continuing the example, a desired height of 252 is cut to the 189 that is available.
			if ( desiredHeight > maxHeight )
				desiredHeight = maxHeight;

			ReportPreview.Height = desiredHeight;
		}

		private void OnRelExplore_Click( object sender, RoutedEventArgs e )
		{
			ExploreRelObj( );
		}

		private void OnOpenRelatedObject( object sender, RoutedEventArgs e )
		{
			// Tag is set only in SetReportItem, and only when the model object is a
			// ReportModelObject.
			var rmo = (ReportModelObject)ObjectLink.Tag;
			GetProjectHost( ).OpenObject( rmo.ModelObject );
		}

		private void OnDetachRelatedObject( object sender, RoutedEventArgs e )
		{
			GetProjectHost( ).CloseActiveTabRelatedObjectPanel( );
		}

		private void OnActionButtonClick( object sender, RoutedEventArgs e )
		{
			// Nothing happens when there is no report explorer or when the model object is of
			// another type.
			if ( GetProjectHost( ).GetReportExplorer( ) != null && GetReportItem( ).GetModelObject( ) is ReportModelObject )
				GetProjectHost( ).GetReportExplorer( ).ShowReport( (ReportModelObject)GetReportItem( ).GetModelObject( ) );
		}

		public override void OnLoaded( )
		{
			if ( GetReportItem( ) != null )
			{
				GetReportItem( ).LoadRels( );
				UpdatePreviewHeight( );
			}
		}

		private void ExploreRelObj( )
		{
			// Only an explicit false stops the switch, so both a true and a null result clear the
			// active object and show the explorer.
			bool? result = GetPanelContext( ).ConfirmClose( false );
			if ( result != false )
			{
				GetPanelContext( ).SetActiveObject( null );
				GetPanelContext( ).ShowExplorer( );
			}
		}
	}
}
