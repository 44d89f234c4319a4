/*
 * Lists computation warnings, showing at most 99 of them with an overflow label that counts the
 * rest, and copies one warning or all of them to the clipboard. SetWarnings stores the full count
 * in warningCount before trimming the list. UpdateCommands then uses that count and the bound list
 * to enable the copy-all button and to show or hide the overflow text. When the list has generated
 * its item containers, the border of the last listed warning gets a margin of 5.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
///     Interaction logic for PreviewConnectionControl.xaml
/// </summary>
internal sealed partial class ComputationWarningsView : UserControl
{
   // The number of warnings that have been appended to the list
   private int warningCount;

   public ComputationWarningsView()
   {
      InitializeComponent();
      // Subscribing to container generation lets the last item's border be looked up only after
      // its visual has been created.
      warningsList.ItemContainerGenerator.StatusChanged += OnGeneratorStatusChanged;
   }

   private void OnLoaded( object sender, RoutedEventArgs e )
   {
      UpdateCommands();
   }

   private void OnCopyInnerButtonClicked( object sender, RoutedEventArgs e )
   {
      // The casts require the sender to be an ImageButton whose Tag holds a ComputationWarning;
      // any other sender or Tag throws InvalidCastException.
      ImageButton button = (ImageButton)sender;
      ComputationWarning warning = (ComputationWarning)button.Tag;
      ClipboardHelper.Copy( warning.ToString(), this );
   }

   private void OnCopyClicked( object sender, RoutedEventArgs e )
   {
      string text = GetAllWarningsText();
      if( !string.IsNullOrEmpty( text ) )
      {
         ClipboardHelper.Copy( text, this );
      }
   }

   private void UpdateCommands()
   {
      WpfUtil.EnableControls( !CollectionUtil.IsListNullOrEmpty( GetWarnings() ), copyAllButton );
      if( warningCount > 99 )
      {
         // Example: 150 warnings lists 99 of them and sets the text to "+51 warnings".
         overflowText.Text = $"+{warningCount - 99} warnings";
         WpfUtil.SetVisibility( true, overflowText );
      }
      else
      {
         WpfUtil.SetVisibility( false, overflowText );
      }
   }

   private void OnGeneratorStatusChanged( object? sender, EventArgs e )
   {
      if( warningsList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated
          && !CollectionUtil.IsListNullOrEmpty( GetWarnings() ) )
      {
         Border? warningBorder =
            WpfUtil.FindItemControl<Border>( warningsList, GetWarnings().Last(), "WarningBorder", true );

         // cSpell:ignore WarningBorder
         if( warningBorder != null )
         {
            warningBorder.Margin = new Thickness( 5 );
         }
      }
   }

   public string GetAllWarningsText()
   {
      StringBuilder text = new();
      ComputationWarning[] warnings = GetWarnings();
      // Warnings are separated by a blank line (two line breaks), with none after the last one. An
      // empty array yields an empty string, which OnCopyClicked skips.
      for( int i = 0; i <= warnings.Length - 1; i++ )
      {
         text.Append( warnings[i].ToString() );
         if( i < warnings.Length - 1 )
         {
            text.AppendLine();
            text.AppendLine();
         }
      }

      return text.ToString();
   }

   public ComputationWarning[] GetWarnings()
   {
      return warningsList.ItemsSource as ComputationWarning[];
   }

   public void SetWarnings( ComputationWarning[]? value )
   {
      if( value != null )
      {
         warningCount = value.Length;

         // Only show the first 99
         warningsList.ItemsSource = value.Take( 99 ).ToArray();
      }
      else
      {
         warningCount = 0;
         warningsList.ItemsSource = null;
      }

      UpdateCommands();
   }
}
