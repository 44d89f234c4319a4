/*
 * Shows and edits the properties of a cross-table analysis held in a CrossTableContext. The
 * constructor stores the context and passes its cross table to the binder. The binder then reports
 * pending edits into a ButtonState, which enables or disables the Apply and Revert buttons. Apply
 * checks input through the binder, commits with binder.afue, sets IsChanged, notifies the context
 * and reloads, while Revert calls binder.afuf. The note box skips this cycle and writes to the
 * analysis at once, and ResizeContent fits the content host into the height the fixed parts leave
 * over.
 */
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Clients;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Services;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ExtendColumnAnalysisView.xaml
    /// </summary>
    internal sealed partial class CrossTablePropertiesPage : DetailControl, IEditablePage
    {
        private CrossTableContext context;

        public CrossTablePropertiesPage(CrossTableContext e)
        {
            InitializeComponent();
            SetContext(e);
            // The context must be set first because GetCrossTable reads it, and the header comes
            // last because UpdateTitle needs the analysis from the same context.
            binder.afua(GetCrossTable(), GetContext().cuq());
            InitializeHeader();
        }

        public CrossTableContext GetContext()
        {
            return context;
        }

        private void SetContext(CrossTableContext e)
        {
            context = e;
        }

        public AnalysisCrossTable GetAnalysis()
        {
            // Returns null when no context is set, as GetCrossTable also does.
            return GetContext()?.gwk();
        }

        public CrossTableCore GetCrossTable()
        {
            return GetContext()?.gwm();
        }

        private void PageSizeChanged(object e, SizeChangedEventArgs s)
        {
            ResizeContent();
        }

        private void InitializeHeader()
        {
            ActionInfo info = ActionInfoProvider.fwy(typeof(CrossTableAction));
            iconImage.Source = info.Image;
            helpText.Text = info.MiniHelp;
            UpdateTitle();
        }

        public void ResizeContent()
        {
            try
            {
                // Before the first layout pass ActualHeight is 0, so there is nothing to fit yet.
                if (ActualHeight <= 0.0)
                {
                    return;
                }

                FrameworkElement frameworkElement = contentHost.Content as FrameworkElement;
                if (frameworkElement == null)
                {
                    return;
                }

                // Forces a layout pass so that DesiredSize below is current.
                frameworkElement.UpdateLayout();
                // This is the height left for content after the header, note box, help button and
                // footer, each with its margins. For example, 600 total minus 50, 80, 30 and 40
                // leaves 400; a desired height of 300 becomes 302 and fits, while 450 becomes 452
                // and is cut to 400. A negative remainder is clamped to 0.
                double num = ActualHeight - WpfUtil.ActualHeightWithMargins(headerGrid) - WpfUtil.ActualHeightWithMargins(noteBox) - WpfUtil.ActualHeightWithMargins(helpButton) - WpfUtil.ActualHeightWithMargins(footerPanel);
                double num2 = frameworkElement.DesiredSize.Height + 2.0;
                if (num < 0.0)
                {
                    num = 0.0;
                }

                if (num2 > num)
                {
                    num2 = num;
                }

                contentHost.Height = num2;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failed resize never escapes the
                // SizeChanged handler.
                ErrorLogger.hqu(e, null);
            }
        }

        public override void Refresh()
        {
            ReloadData();
            RefreshNote();
        }

        public void ReloadData()
        {
            binder.afub();
            UpdateButtons();
        }

        private void HelpButtonClick(object e, RoutedEventArgs s)
        {
            ShowHelp();
        }

        private void ApplyButtonClick(object e, RoutedEventArgs s)
        {
            Apply();
        }

        private void RevertButtonClick(object e, RoutedEventArgs s)
        {
            Revert();
        }

        private void NoteBoxChanged(object e, ChangedEventArgs s)
        {
            // The note change takes effect at once and marks the project changed, without going
            // through Apply or Revert.
            GetAnalysis().Note = noteBox.Note;
            abet().Project.IsChanged = true;
        }

        private void BinderChanged(object e, EventArgs s)
        {
            UpdateButtons();
        }

        private void ShowHelp()
        {
            abev().oyl(true, true);
        }

        private void UpdateButtons()
        {
            // Both buttons use one flag, so they are always enabled or disabled together.
            ButtonState state = CollectChanges();
            revertButton.IsEnabled = state.cxo();
            applyButton.IsEnabled = state.cxo();
        }

        private ButtonState CollectChanges()
        {
            ButtonState state = new ButtonState(GetCrossTable());
            binder.afuc(state);
            return state;
        }

        public bool AreButtonsEnabled()
        {
            return CollectChanges().cxo();
        }

        public bool ValidateInput()
        {
            if (!binder.afud())
            {
                return false;
            }

            return true;
        }

        public override bool Apply()
        {
            if (!ValidateInput())
            {
                return false;
            }

            // After the commit it sets IsChanged on the object from abey and notifies the context.
            // It then reloads so the controls show what was stored, and recomputes the buttons.
            binder.afue();
            abey().IsChanged = true;
            GetContext().__n6d72fc565b9ac7f315ccb25e();
            ReloadData();
            UpdateButtons();
            return true;
        }

        public override void Revert(bool isRefreshView = true)
        {
            // With isRefreshView false the binder is left alone and only the button states are
            // recomputed.
            if (isRefreshView)
            {
                binder.afuf();
            }

            UpdateButtons();
        }

        public override bool? AllowSelectionChange(bool isOk)
        {
            // Unlike CollectChanges, this state is built without the cross table. When the binder
            // reports no pending changes, the method returns null and no confirmation dialog
            // appears.
            ButtonState state = new ButtonState();
            binder.afuc(state);
            if (state.cxo())
            {
                return ApplyRevertDialog.ConfirmChanges(this, isOk);
            }

            return null;
        }

        public void UpdateTitle()
        {
            if (GetAnalysis() != null)
            {
                titleText.Text = string.Format(abfi("EDITLINE_CROSS_TABLE_NAME"), GetAnalysis().Name);
            }
        }

        public void RefreshNote()
        {
            if (GetAnalysis() != null)
            {
                noteBox.Note = GetAnalysis().Note;
            }
        }

        public void ApplyChange(ChangeRequest breakpoint)
        {
            binder.afve(breakpoint);
        }

        public override bool HasLineAtBottom
        {
            get { return false; }
        }
    }
}
