/*
 * A user control that lays out a 16×16 icon and a text block side by side in a grid wrapped in a
 * border, with the icon in an auto-sized column 0 and the text filling a star-sized column 1. The
 * Text dependency property drives what is shown: a change goes through the static callback to the
 * virtual OnTextChanged, which writes into the text block, so subclasses can override how text is
 * displayed. Callers may then append controls: AddButton and AddImageButton each add a new auto
 * column at the right, AddButtonRow puts a button in a second row, and AddIconButton adds a copy
 * button that puts Text on the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Controls;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{ 
   internal class IconTextRow : UserControl
   { 
      private readonly Image iconImage; 
      private readonly TextBlock textBlock; 
      /// <summary>
      /// Protected so subclasses can add their own columns, rows or children to the same layout.
      /// </summary>
      protected Grid ContentGrid; 
      protected Border ContentBorder; 
      public IconTextRow () 
      { 
         ContentBorder = new Border(); 
         ContentGrid = new Grid(); 
         // Column 0 sizes to the icon and column 1 takes all remaining width, so buttons added
         // later go into further auto columns to the right of the text.
         ContentGrid.AddGridColumns (GridLength.Auto, new GridLength (1, GridUnitType.Star)); 
         textBlock = ControlFactory.Text (String.Empty, new Thickness (5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center); 
         // Caps the text at 200 units of height; longer text is cut off rather than growing the
         // row.
         textBlock.MaxHeight = 200; 
         iconImage = ControlFactory.Image (null, 16, 16); 
         iconImage.AddToGrid (ContentGrid, 0, 0); 
         textBlock.AddToGrid (ContentGrid, 1, 0); 
         ContentBorder.Child = ContentGrid; 
         Content = ContentBorder; 
      } 
      /// <summary>
      /// Default value is null; every change is routed through OnTextPropertyChanged.
      /// </summary>
      public static readonly DependencyProperty TextProperty = DependencyProperty.Register ("Text" , typeof (string) , typeof (IconTextRow) , new UIPropertyMetadata (null , OnTextPropertyChanged)); 
      /// <summary>
      /// Subclasses can override this to render the text differently, for example through the
      /// inlines from GetInlines.
      /// </summary>
      public virtual void OnTextChanged (string p_str) 
      { 
         textBlock.Text = p_str; 
      } 
      /// <summary>
      /// Gives direct access to the text block's inlines for formatted content; this bypasses the
      /// Text property.
      /// </summary>
      public InlineCollection GetInlines () 
      { 
         return textBlock.Inlines; 
      } 
      public ImageSource Image
      { 
         get 
         { 
            return iconImage.Source; 
         } 
         set 
         { 
            iconImage.Source = value; 
	      } 
	   } 
	   public double IconWidth
      { 
         get 
         { 
            return iconImage.Width; 
         } 
         set 
         { 
            iconImage.Width = value; 
	      } 
	   } 
	   public double IconHeight
      { 
         get 
         { 
            return iconImage.Height; 
         } 
         set 
         { 
            iconImage.Height = value; 
	      } 
	   } 
	   public HorizontalAlignment ContentHorizontalAlignment
      { 
         get 
         { 
            return ContentGrid.HorizontalAlignment; 
         } 
         set 
         { 
            ContentGrid.HorizontalAlignment = value; 
	      } 
	   } 
	   public VerticalAlignment ContentVerticalAlignment
      { 
         get 
         { 
            return ContentGrid.VerticalAlignment; 
         } 
         set 
         { 
            ContentGrid.VerticalAlignment = value; 
	      } 
	   } public 
      Button AddButtonRow (string p_text , double? p_width , double p_topMargin , HorizontalAlignment p_horizontalAlignment , RoutedEventHandler p_successHandler) 
      { 
         // The constructor defines no rows, so this adds two auto rows; the icon and text stay in
         // row 0 and the button goes below them in row 1.
         ContentGrid.AddGridRows (GridLength.Auto , GridLength.Auto); 
         var b = ControlFactory.Button (p_text , p_width , 24 , new Thickness (5 , p_topMargin , 5 , 5) , new Thickness (5 , 0 , 5 , 0) , p_horizontalAlignment , VerticalAlignment.Center , p_successHandler); 
         // Placed at column 0, row 1 with the extra arguments 2 and 1 so it can run under both the
         // icon and the text columns.
         b.AddToGrid (ContentGrid , 0 , 1 , 2 , 1); 
         return b; 
      }  
      public Button AddButton (string p_text , double? p_width , RoutedEventHandler p_successHandler) 
      { 
         // Each call appends one auto column; right after the constructor the grid has 2 columns,
         // so the first added button lands in column 2, the next in column 3.
         ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto}); 
         var b = ControlFactory.Button (p_text , p_width , 24 , new Thickness (10 , 5 , 5 , 5) , new Thickness (5 , 0 , 5 , 0) , HorizontalAlignment.Right , VerticalAlignment.Center , p_successHandler); 
         b.AddToGrid (ContentGrid , ContentGrid.ColumnDefinitions.Count - 1 , 0); 
         return b; 
      } 
      public ImageButton AddImageButton (ImageSource p_imageSource , string p_tooltip , double? p_imageWidth , double? p_imageHeight , Thickness? p_imageSideMargin , Thickness? p_extraMargin , RoutedEventHandler p_successHandler , bool p_isGrayscaled) 
      { 
         ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto}); 
         // With no margin given, the image gets 5 units on every side.
         if (p_imageSideMargin == null) 
            p_imageSideMargin = new Thickness (5); 
         // The string "16" is passed as imageGrayAlpha only when grayscale is requested; otherwise
         // null is passed.
         var b = ControlFactory.ImageButton (p_imageSource , p_tooltip , p_imageWidth , p_imageHeight , 16 , 16 , margin : p_imageSideMargin , extraMargin : p_extraMargin , generalHorizontalAlignment : HorizontalAlignment.Right , imageGrayAlpha : p_isGrayscaled ? "16" : null , successHandler : p_successHandler); 
         b.AddToGrid (ContentGrid , ContentGrid.ColumnDefinitions.Count - 1 , 0); 
         return b; 
      } 
      public void AddIconButton (Thickness? p_margin , bool p_isGrayscaled) 
      { 
         // Copy button with a 24×24 image and no extra margin; clicking it runs CopyText.
         AddImageButton (ImageLoader.Image ("public.svg/morph/ic_content_copy_36px_18dp.png") , "Copy" , 24 , 24 , p_margin , new Thickness (0) , CopyText , p_isGrayscaled); 
      } 
      /// <summary>
      /// Checks the text block's current text, which can differ from the Text property when
      /// OnTextChanged is overridden.
      /// </summary>
      public bool HasText () 
      { 
         return ! String.IsNullOrEmpty (textBlock.Text); 
      } 
      public virtual 
      string Text 
      { 
         get 
         { 
            return (string) GetValue (TextProperty); 
	      } 
         set 
         { 
            SetValue (TextProperty, value); 
	      } 
      } 
      private static void OnTextPropertyChanged (DependencyObject p_dependencyObject , DependencyPropertyChangedEventArgs e) 
      { 
         ((IconTextRow) p_dependencyObject).OnTextChanged (e.NewValue as string); 
      } private 
      void CopyText (object sender , RoutedEventArgs e) 
      { 
         // Copies the Text property value, not the text block contents, and passes the row itself
         // along.
         ClipboardHelper.Copy (Text, this); 
      }  
   } 
} 
