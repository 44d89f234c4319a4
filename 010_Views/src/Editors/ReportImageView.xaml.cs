using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace Editors
{
   /// <summary>
   /// Editor for an image that is part of a report.
   /// </summary>
   internal sealed class ReportImageView : ReportObjectEditorBase, IComponentConnector
   {
      public ReportImageView( ReportImage transformation )
      {
         InitializeComponent();

         _reportImage = transformation;

         SizeChanged += this.ReportImageView_SizeChanged;
      }


      /// <summary>
      /// Keeps an image that is smaller than the available space at its own size.
      /// </summary>
      private void ReportImageView_SizeChanged( object sender, SizeChangedEventArgs e )
      {
         if ( _reportImage.Image != null )
         {
            if ( previewImage.ActualWidth > _reportImage.Image.Width )
            {
               previewImage.Width = _reportImage.Image.Width;
            }

            if ( previewImage.ActualHeight > _reportImage.Image.Height )
            {
               previewImage.Height = _reportImage.Image.Height;
            }
         }
      }


      public override string GetTitle()
      {
         return ResourceStrings.Get( -272484056 );
      }


      public override string GetDescription()
      {
         return ResourceStrings.Get( -272483874 );
      }


      public override ReportObject GetReportObject()
      {
         return _reportImage;
      }


      #region Loading methods

      public override void RefreshView()
      {
         previewImage.Source = _reportImage.Image;
         SetRenderMode( _reportImage.RenderMode );

         UpdateControlVisibility();
      }


      /// <summary>
      /// Enables or disables controls depending on whether an image has been loaded.
      /// </summary>
      private void UpdateControlVisibility()
      {
         clearButton.IsEnabled = _reportImage.Image != null;

         WpfUtil.SetVisibility( _reportImage.Image != null, imageBorder );
         WpfUtil.SetVisibility( _reportImage.Image == null, noImageText );
      }

      #endregion


      #region Event wiring

      /// <summary>
      /// Lets the user select an image file and sets it as the report image.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void AddColumnIndicatorClick( object sender, RoutedEventArgs e )
      {
         string fileName = FileSystemUtil.ShowOpenFileDialog( "Select a file", null, "Picture files|*.jpg;*.gif;*.png;*.bmp;*.wmf", null, null );

         if ( string.IsNullOrEmpty( fileName ) == true )
         {
            return;
         }

         try
         {
            if ( FileSystemUtil.SafeGetFileSize( fileName ) > 1048576L )
            {
               MessageBoxUtil.ErrorMessageBox( ResourceStrings.Get( -272483819 ), null );
               return;
            }

            BitmapImage bitmap = new BitmapImage( new Uri( fileName ) );

            ChangeProperty( ResourceStrings.Get( -272429433 ), _reportImage.Image, bitmap );

            this.RefreshView();

            GetParentControl().ShowTransformationMessages();
         }
         catch ( Exception ex )
         {
            MessageBoxUtil.ErrorMessageBox( "Unable to load selected image due to an error." + ex.Message, null );
         }
      }


      /// <summary>
      /// Removes the report image.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void ClearColumnIndicatorClick( object sender, RoutedEventArgs e )
      {
         if ( _reportImage.Image != null )
         {
            ChangeProperty( ResourceStrings.Get( -272429433 ), _reportImage.Image, null );

            this.RefreshView();

            GetParentControl().ShowTransformationMessages();
         }
      }


      private void ImageRenderModeCombo_SelectedIndexChanged( object sender, FormatChangedEventArgs e )
      {
         if ( GetRenderMode() != _reportImage.RenderMode )
         {
            ChangeProperty( "Report image render mode modified", _reportImage.RenderMode, GetRenderMode() );
         }
      }

      #endregion


      public ReportImageRenderMode GetRenderMode()
      {
         return (ReportImageRenderMode)renderModeBox.SelectedIndex;
      }


      public void SetRenderMode( ReportImageRenderMode renderMode )
      {
         renderModeBox.SelectedIndex = (int)renderMode;
      }


      #region IComponentConnector Members

      [GeneratedCodeAttribute( "PresentationBuildTasks", "4.0.0.0" )]
      [DebuggerNonUserCode]
      public void InitializeComponent()
      {
         if ( _contentLoaded )
         {
            return;
         }

         _contentLoaded = true;

         Uri resourceLocater = new Uri( @"/Morph;component/desktop/projects/reportviews/reportimaging/reportimageview.xaml", UriKind.Relative );

         Application.LoadComponent( this, resourceLocater );
      }


      [DebuggerNonUserCode]
      [GeneratedCodeAttribute( "PresentationBuildTasks", "4.0.0.0" )]
      internal Delegate CreateEventDelegate( Type delegateType, string handler )
      {
         return Delegate.CreateDelegate( delegateType, this, handler );
      }


      [DebuggerNonUserCode]
      [GeneratedCodeAttribute( "PresentationBuildTasks", "4.0.0.0" )]
      [EditorBrowsable( EditorBrowsableState.Never )]
      void IComponentConnector.Connect( int connectionId, object target )
      {
         switch ( connectionId )
         {
            case 1:
               this.rootGrid = (Grid)target;
               break;
            case 2:
               ( (Button)target ).Click += new RoutedEventHandler( this.AddColumnIndicatorClick );
               break;
            case 3:
               this.clearButton = (ImageButton)target;
               this.clearButton.Click += new RoutedEventHandler( this.ClearColumnIndicatorClick );
               break;
            case 4:
               this.noImageText = (TextBlock)target;
               break;
            case 5:
               this.imageBorder = (Border)target;
               break;
            case 6:
               this.previewImage = (Image)target;
               break;
            case 7:
               this.renderModeBox = (FormatToggleControl)target;
               break;
            default:
               this._contentLoaded = true;
               break;
         }
      }

      #endregion


      #region Fields

      private ReportImage _reportImage;

      internal Grid rootGrid;
      internal ImageButton clearButton;
      internal TextBlock noImageText;
      internal Border imageBorder;
      internal Image previewImage;
      internal FormatToggleControl renderModeBox;

      private bool _contentLoaded;

      #endregion
   }
}
