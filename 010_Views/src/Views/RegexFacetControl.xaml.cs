/*
 * Filters a column by a regular expression and shows a bar and a count for each of four row
 * selections: all, matched, not matched and not text. BindAsync attaches a facet view, creating a
 * regex view through the dataset service when none is passed, then copies the view's pattern, case
 * flag and mode into the editor. Refresh queues RefreshDisplay on the dispatcher, which reads the
 * view's display data into the radio buttons and bars and then updates the status bar. Saving goes
 * through SetRegexPatternAsync, which sends the pattern to the view only when it differs; on
 * failure it sets isEditingRegex, so the error panel replaces the content grid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;

namespace Views
{
   /// <summary>
   /// Interaction logic for RegexFacetControl.xaml
   /// </summary>
   internal sealed partial class RegexFacetControl : FacetColumnControl
   {
      /// <summary>
      /// Caches the mode from the view's display data and feeds GetTitle; only
      /// SetInitializationMode updates it, so radio clicks alone leave it unchanged.
      /// </summary>
      protected RegexSelection SelectedMode;
      /// <summary>
      /// When true, UpdateVisibility hides ContentGrid and shows ErrorPanel; a failed save or
      /// DismissButton_Click sets it, and each save clears it first.
      /// </summary>
      private bool isEditingRegex = false;

      public RegexFacetControl()
      {
         InitializeComponent();
      }

      /// <summary>
      /// The cast throws if the bound view is of another type, while a null base view stays null,
      /// which is why IsFiltered and HasSelection use the null-conditional form.
      /// </summary>
      public new RegexFacetView GetFacetView()
      {
         return (RegexFacetView)base.GetFacetView();
      }

      public override async Task BindAsync(string title, int columnIndex, MetaColumn column, FacetViewBase facetView, FacetPresentationInfo facetPresentationInfo, 
         DatasetFacetService facetService)
      {
         await base.BindAsync(title, columnIndex, column, facetView, facetPresentationInfo, facetService);

         // With no view passed in, a regex view with an empty pattern is created and bound, so the
         // GetFacetView calls below have a view to read.
         if (facetView == null)
         {
            UpdateVisibility();
            var rf = await GetDatasetService().CreateRegexFacetViewAsync(columnIndex, "", false, CancellationToken.None);
            SetFacetView(rf);
         }

         ConfigureRadioButtons();
         Apply();
         UpdateVisibility();
         UpdateEditorUI();
         // The checkbox means case sensitive, so it holds the inverse of the view's
         // CaseInsensitive flag.
         SetPattern2(GetFacetView().Pattern);
         SetCaseSensitiveChecked(!GetFacetView().CaseInsensitive);
         SetDefaultPresentationInfo(facetPresentationInfo);
         SetInitializationMode();
      }

      public override void Apply()
      {
         Refresh();
         UpdateVisibility();
      }

      public override void Refresh()
      {
         // Queued rather than run directly, so the caller returns before the bars and radio
         // buttons change.
         Dispatcher.BeginInvoke(new Action(RefreshDisplay));
      }

      public override void OnActivated()
      {
         // Activation resets the radio choice to All before the base handling runs.
         SetFacetSelection(RegexSelection.All);
         base.OnActivated();
      }

      public override bool CanApply()
      {
         return GetFacetView().SupportsToActionConversion;
      }

      void FacetSelection_Click(object sender, RoutedEventArgs e)
      {
         UpdateVisibility();
         // The choice is pushed to the view before UpdateEditorUI, so the status bar reads the
         // view's HasSelection and HasChanges after the update.
         EvaluateExpression();
         UpdateEditorUI();
         OnCollapsed(EventArgs.Empty);
      }

      private void EvaluateExpression()
      {
         GetFacetView().SetSelection(GetFacetSelection());
      }

      private void SetInitializationMode()
      {
         RegexFacetState data = GetFacetView().GetDisplayData();
         SelectedMode = data.Mode;
      }

      private void ConfigureRadioButtons()
      {
         // A fresh GUID per bind gives each control its own radio group name, so several regex
         // facets in one window do not uncheck each other's buttons.
         Guid id = Guid.NewGuid();
         string s = $"GroupName{id}";
         AllRadio.GroupName = s;
         MatchedRadio.GroupName = s;
         NotMatchedRadio.GroupName = s;
         NotTextRadio.GroupName = s;
      }

      private void UpdateVisibility()
      {
         WpfUtil.SetVisibility(!String.IsNullOrEmpty(Description), DescriptionText);
         WpfUtil.SetVisibility(!isEditingRegex, ContentGrid);
         WpfUtil.SetVisibility(isEditingRegex, ErrorPanel);
      }

      private RegexSelection GetFacetSelection()
      {
         // IsChecked.Value throws if a button's state is null; when none of the first three
         // buttons is checked, the result is NotText.
         if (AllRadio.IsChecked.Value)
         {
            return RegexSelection.All;
         }
         else if (MatchedRadio.IsChecked.Value)
         {
            return RegexSelection.Matched;
         }
         else if (NotMatchedRadio.IsChecked.Value)
         {
            return RegexSelection.NotMatched;
         }

         return RegexSelection.NotText;
      }

      private void SetFacetSelection(RegexSelection rowType)
      {
         switch (rowType)
         {
            case RegexSelection.All:
               AllRadio.IsChecked = true;
               break;
            case RegexSelection.Matched:
               MatchedRadio.IsChecked = true;
               break;
            case RegexSelection.NotMatched:
               NotMatchedRadio.IsChecked = true;
               break;
            case RegexSelection.NotText:
               NotTextRadio.IsChecked = true;
               break;
            // Any other enum value falls back to All.
            default:
               AllRadio.IsChecked = true;
               break;
         }
      }

      public override bool IsFiltered()
      {
         // Reports the view's HasSelection, while HasSelection below reports HasChanges; both give
         // false while no view is bound.
         return GetFacetView()?.HasSelection ?? false;
      }

      public override bool HasSelection()
      {
         return GetFacetView()?.HasChanges ?? false;
      }

      public override string GetTitle()
      {
         return EnumUtil.GetEnumDescription(SelectedMode);
      }

      private void UpdateEditorUI()
      {
         StatusBar.ShowMessage(IsFiltered(), HasSelection(), EnumUtil.GetEnumDescription(GetFacetSelection()), null);
      }

      private void UpdateFacetDisplay(RegexFacetState rf, RegexSelection selection)
      {
         BarIndicator rb = GetRadioButton(selection);
         int displayCount = 0;
         switch (selection)
         {
            case RegexSelection.All:
               displayCount = rf.AllCount;
               break;
            case RegexSelection.Matched:
               displayCount = rf.MatchedCount;
               break;
            case RegexSelection.NotMatched:
               displayCount = rf.NotMatchedCount;
               break;
            case RegexSelection.NotText:
               displayCount = rf.NotTextCount;
               break;
         }

         // Percent of the unfiltered column length, for example 25 matches out of 200 rows gives
         // 12.5; a length of zero gives 0, so there is no division by zero.
         var pct = ((base.GetFacetView().UnfilteredColumnLength > 0) 
            ? (double)displayCount / base.GetFacetView().UnfilteredColumnLength * 100 
            : 0);

         rb.Value = pct;
         rb.Text = Convert.ToString(displayCount);
      }

      private BarIndicator GetRadioButton(RegexSelection selection)
      {
         switch (selection)
         {
            case RegexSelection.All:
               return AllBar;
            case RegexSelection.Matched:
               return MatchedBar;
            case RegexSelection.NotMatched:
               return NotMatchedBar;
            case RegexSelection.NotText:
               return NotTextBar;
         }

         // Any value outside the four selections yields null.
         return null;
      }

      private async Task SetRegexPatternAsync()
      {
         try
         {
            // Cleared first, so the content grid shows again while the save runs.
            isEditingRegex = false;
            UpdateVisibility();
            // The pattern is sent to the view only when the trimmed text or the case-sensitivity
            // switch differs from the current one.
            if (GetFacetView().Pattern != GetPattern() || GetFacetView().CaseInsensitive != !GetCaseSensitiveChecked())
            {
               // Raised before the await, so listeners hear of the change even if SetPattern then
               // throws.
               PatternChanged(EventArgs.Empty);
               await GetFacetView().SetPattern(
                  GetPattern(), 
                  !GetCaseSensitiveChecked(), 
                  CancellationToken.None
               );
            }
         }
         catch (OperationCanceledException)
         {
         }
         catch (Exception ex)
         {
            // Any failure other than cancellation, such as a pattern the view rejects, refocuses
            // the text box, shows the error panel and then opens the message dialog.
            PatternTextBox.Focus();
            isEditingRegex = true;
            UpdateVisibility();
            MessageDialogs.ShowError("Invalid Regex Expression: " + ex.Message,
               this);
         }
         finally
         {
            // Runs on every outcome, cancellation included: the description label is synced from
            // the text box and a refresh is queued.
            DescriptionText.Text = Description;
            Apply();
         }
      }

      private void DismissButton_Click(object sender, RoutedEventArgs e)
      {
         isEditingRegex = true;
         UpdateVisibility();
      }

      private void InEditMode_Changed(object sender, EventArgs e)
      {
         SetInitializationMode();
         OnValueChanged(e);
      }

      private void CaseInsensitive_Changed(object sender, EventArgs e)
      {
         OnSelectionChanged(e);
      }

      private void Editor_TextChanged(object sender, EventArgs e)
      {
         PatternChanged(e);
         SetInitializationMode();
      }

      /// <summary>
      /// SetRegexPatternAsync catches the update's exceptions itself, so this async void handler
      /// does not rethrow them.
      /// </summary>
      private async void RegexSave_Click(object sender, RoutedEventArgs e)
      {
         await SetRegexPatternAsync();
      }

      public override FacetPresentationInfo GetDefaultPresentationInfo()
      {
         return new RegexFacetPresentationInfo() { Description = Description };
      }

      public override void SetDefaultPresentationInfo(FacetPresentationInfo pinfo)
      {
         // Presentation info of any other type is ignored and the current description is kept.
         RegexFacetPresentationInfo info = pinfo as RegexFacetPresentationInfo;
         if (info != null)
         {
            Description = info.Description;
            DescriptionText.Text = Description;
         }
      }

      private void RefreshDisplay()
      {
         // The bars are left as they are while the view is missing, invalid or updating, but the
         // status bar is still refreshed.
         if (base.GetFacetView() != null && !base.GetFacetView().IsInvalid && !base.GetFacetView().IsUpdating)
         {
            RegexFacetState data = GetFacetView().GetDisplayData();
            // The view's stored mode sets the radio choice, then all four bars are drawn from this
            // same snapshot.
            SetFacetSelection(data.Mode);
            UpdateFacetDisplay(data, RegexSelection.All);
            UpdateFacetDisplay(data, RegexSelection.Matched);
            UpdateFacetDisplay(data, RegexSelection.NotMatched);
            UpdateFacetDisplay(data, RegexSelection.NotText);
         }
         UpdateEditorUI();
      }

      public string GetPattern()
      {
         // Trimmed, so " a+ " in the box compares equal to a stored pattern of "a+" and no save is
         // sent.
         return PatternTextBox.Text.Trim();
      }

      public void SetPattern2(string value)
      {
         PatternTextBox.Text = value;
      }

      public bool GetCaseSensitiveChecked()
      {
         return CaseSensitiveCheckBox.IsChecked.GetValueOrDefault();
      }

      public void SetCaseSensitiveChecked(bool value)
      {
         CaseSensitiveCheckBox.IsChecked = value;
      }

      public string Description
      {
         // The getter trims the text but the setter stores the value as given.
         get { return DescriptionTextBox.Text.Trim(); }
         set { DescriptionTextBox.Text = value; }
      }
   }
}
