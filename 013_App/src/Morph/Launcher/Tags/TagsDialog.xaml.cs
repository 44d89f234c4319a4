/*
 * Resizable modal dialog for editing a caller-supplied tag collection. ShowTagsDialog sets Tags
 * and the owner before the window loads. On Loaded the tags go to the list control and the
 * empty-list label is updated, and later item changes refresh that label. OK closes with true only
 * when the list control validates.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Morph.Launcher.Tags
{
	/// <summary>
	/// Interaction logic for TagsDialog.xaml
	/// </summary>
	internal partial class TagsDialog : Dialog
	{
		public StringCollection Tags { get; set; } = new StringCollection( );

		public TagsDialog( )
		{
			InitializeComponent( );
			this.Loaded += window_Loaded;
		}

		protected override void OnInitialized( EventArgs e )
		{
			base.OnInitialized( e );
			// Manual sizing replaces size-to-content so the resize grip can take effect.
			SizeToContent = SizeToContent.Manual;
			ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		void window_Loaded( object sender, EventArgs e )
		{
			WpfUtil.RemoveWindowMinimizeButton( this );
			WpfUtil.RemoveWindowMaximizeButton( this );
			ShowTags( );
			SetAvailabilityOfControls( );
			Activate( );
		}

		private void ctlTags_ItemsChanged( object sender, EventArgs e )
		{
			SetAvailabilityOfControls( );
		}

		void SetAvailabilityOfControls( )
		{
			WpfUtil.SetVisibility( Tags.IsListNullOrEmpty( ), lblNoTags );
		}

		void ShowTags( )
		{
			try
			{
				ctlTags.Items = Tags;
			}
			catch( Exception x )
			{
				Global.HandleException( x );
			}
		}

		public void Apply( )
		{
			if( ctlTags.Validate( "tags", "tag" ) )
				DialogResult = true;
		}

		private void btnOK_Click( object sender, RoutedEventArgs e )
		{
			Apply( );
		}

		public static bool ShowTagsDialog( StringCollection tags, Window owner )
		{
			var dialog = new TagsDialog( )
			{
				Tags = tags,
				Owner = owner
			};
			// A null result, such as closing without OK, counts as false.
			return dialog.ShowDialog( ) == true;
		}
	}
}
