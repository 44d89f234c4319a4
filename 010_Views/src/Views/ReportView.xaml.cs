/*
 * Runs the report options panel for a ReportTableView, made up of a status line about the bound
 * table's output, a totals-label box and a column-totals editor. OnViewChanged and
 * DataSource_HookupTable refresh the status and rebind the editor, and OnViewChanged also
 * snapshots the view's column totals into currentColumnTotals. Label edits are committed when the
 * box loses focus or Enter is pressed. Totals edits are compared with the snapshot and, when they
 * differ, recorded as a property change through the page context, after which the totals are
 * recalculated and the snapshot is taken again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.CSContracts;
using Table = Morph.CSContracts.Table;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.FlowManagement;
using Morph.Engine;
using Morph.Util;
using Morph.Wpf.Common.Resources;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
///     Interaction logic for ReportView.xaml
/// </summary>
internal sealed partial class ReportView : ReportPanelBase
{
   // To avoid extra Morph operations
   private ColumnTotalCollection currentColumnTotals;

   /// <summary>
   ///     ReportView constructor
   /// </summary>
   public ReportView()
   {
      InitializeComponent();
   }

   /// <summary>
   ///     Get associated report table view
   /// </summary>
   /// <returns> </returns>
   public ReportTableView GetReportView()
   {
      return View as ReportTableView;
   }


   public override string Title
   {
      get { return "Report Options"; }
   }

   public override string MiniHelp
   {
      get { return """Displays options used for generating a report in Crystal Reports""";
      }
   }

   public override void OnViewChanged()
   {
      SetTotalsLabel( GetReportView().TotalsLabel );

      HandleOutputStatus( Table );
      HandleChangeInFields( Table );

      // The clone is a separate snapshot, not the live collection the editor is bound to, so
      // UpdateColumnTotals can detect later edits to the view's totals by comparing the two.
      currentColumnTotals = GetReportView().ColumnTotals.Clone();
   }

   private void HandleOutputStatus( Table table )
   {
      // A missing table is checked before output validity. Each case shows its own message and
      // returns, so the status line is hidden only for an existing table with valid output.
      if( table == null )
      {
         statusTextBlock.Text = Exceptions.TableNoLongerExists;
         WpfUtil.SetVisibility( true, statusTextBlock );
         return;
      }

      if( !table.IsOutputValid )
      {
         statusTextBlock.Text = Exceptions.TableOutputNotValid;
         WpfUtil.SetVisibility( true, statusTextBlock );
         return;
      }

      WpfUtil.SetVisibility( false, statusTextBlock );
   }

   private void HandleChangeInFields( Table table )
   {
      // With valid output the editor offers the dataset's current field names. Otherwise it falls
      // back to the column names already stored in the totals, so existing settings stay editable.
      if( table is { IsOutputValid: true } )
      {
         columnTotalsEditor.Bind(
            table.Output.Dataset.FieldNames.ToList(),
            GetReportView().ColumnTotals );
      }
      else
      {
         columnTotalsEditor.Bind(
            GetReportView().ColumnTotals.ColumnNames.ToList(),
            GetReportView().ColumnTotals );
      }
   }

   // Commits the edited totals label when it differs from the view's
   private void SetGroupHeaderLabelAction()
   {
      if( GetTotalsLabel() != GetReportView().TotalsLabel )
      {
         GetPageContext().SetPropertyValue( GetReportView(), ResourceStrings.ResolveString( 548521023 ),
            GetReportView().TotalsLabel, GetTotalsLabel() );
      }
   }

   private void UpdateColumnTotals()
   {
      // SequenceEqual compares the elements pairwise in order using ColumnTotalComparer, so a
      // change in order also counts as a change.
      if( !currentColumnTotals.SequenceEqual( GetReportView().ColumnTotals, new ColumnTotalComparer() ) )
      {
         GetPageContext().SetPropertyValue( GetReportView(), PropertyNames.ColumnTotals, currentColumnTotals,
            GetReportView().ColumnTotals );
         // Taking a new snapshot after recording the change makes the next comparison start from
         // the committed totals.
         currentColumnTotals = GetReportView().ColumnTotals.Clone();

         if( !GetReportView().ReportTable.IsTableMissing && GetReportView().HasTotals )
         {
            Morph.Engine.Totals.Calculate( GetReportView().ReportTable.Table.LastAction );
         }

         GetPageContext().ResumeErrorProvidersUponRealModifications();
      }
   }

   // Panel label, lost focus
   private void TotalsLabelValue_OnLostFocus( object sender, RoutedEventArgs e )
   {
      SetGroupHeaderLabelAction();
   }

   private void TotalsLabelValue_KeyDown( object sender, KeyEventArgs e )
   {
      // When enter is pressed
      if( e.Key == Key.Return )
      {
         SetGroupHeaderLabelAction();
      }
   }

   private void OnViewLoaded( object sender, RoutedEventArgs e )
   {
      // Detaching first keeps ResetAggregations from triggering the handler. It also prevents a
      // second subscription from stacking up if the view is loaded again.
      columnTotalsEditor.TotalsChanged -= ColumnTotalsControl_OnModelValuesChanged;
      columnTotalsEditor.ResetAggregations();
      UpdateColumnTotals();

      columnTotalsEditor.TotalsChanged += ColumnTotalsControl_OnModelValuesChanged;
   }

   private void ColumnTotalsControl_OnModelValuesChanged( object? sender, EventArgs e )
   {
      // While properties are being set every change is double checked, which would cause unnecessary recalculations
      if( GetPageContext()?.ArePropertiesBeingSet() == false )
      {
         UpdateColumnTotals();
      }
   }

   public string GetTotalsLabel()
   {
      return totalsLabelBox.Text;
   }

   public void SetTotalsLabel( string value )
   {
      totalsLabelBox.Text = value;
   }

   public override void DataSource_HookupTable( Table value )
   {
      base.DataSource_HookupTable( value );
      HandleOutputStatus( value );
      HandleChangeInFields( value );
   }
}
