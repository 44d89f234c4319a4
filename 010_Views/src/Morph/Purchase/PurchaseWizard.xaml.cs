/*
 * Modal wizard that hosts one page at a time in the grid, starting with the email step once the
 * window loads. Every page gets the same PurchaseState, so data applied on one step is seen by
 * later ones. LoadStep swaps pages, rewires the page's events and sets the buttons from its flags.
 * MoveNext validates and applies the page, gets the next page (awaiting async pages with the UI
 * locked), links it back and loads it.
 */
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Input;
using Views;

namespace Morph.Purchase
{
    internal partial class PurchaseWizard : DialogWindowBase
    {
        private WizardPage? _ctlCurrent;
        /// <summary>
        /// The single state object handed to every page loaded into this wizard.
        /// </summary>
        private readonly PurchaseState _purchaseData = new PurchaseState();

        public PurchaseWizard()
        {
            InitializeComponent();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadStep(new EmailStepControl());
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Turns off content sizing so the user can resize the window with the grip.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void LoadStep(WizardPage ctl)
        {
            // Detaches the outgoing page before removing it, so events it still raises no longer
            // drive the wizard.
            if (_ctlCurrent != null)
            {
                _ctlCurrent.RemovePageChanged(ctlCurrent_MoveToStepRequest);
                _ctlCurrent.RemoveActivated(ctlCurrent_MoveNextRequest);
                _ctlCurrent.RemoveDeactivated(ctlCurrent_AsyncRequestStarted);
                _ctlCurrent.RemoveFinished(ctlCurrent_AsyncRequestCompleted);
                _ctlCurrent.RemoveCancelled(ctlCurrent_CanMoveNextChanged);

                grid.Children.Remove(_ctlCurrent);
            }

            _ctlCurrent = ctl;
            // State is assigned before ShowProperties runs below, so the page can read it when
            // filling its controls.
            _ctlCurrent.SetWizardState(_purchaseData);
            _ctlCurrent.AddPageChanged(ctlCurrent_MoveToStepRequest);
            _ctlCurrent.AddActivated(ctlCurrent_MoveNextRequest);
            _ctlCurrent.AddDeactivated(ctlCurrent_AsyncRequestStarted);
            _ctlCurrent.AddFinished(ctlCurrent_AsyncRequestCompleted);
            _ctlCurrent.AddCancelled(ctlCurrent_CanMoveNextChanged);

            WpfUtil.AddToGrid(_ctlCurrent, grid, 0, 0, 1, 1);

            WpfUtil.SetVisibility(_ctlCurrent.HasBackButton, btnBack);
            WpfUtil.SetVisibility(_ctlCurrent.HasNextButton, btnNext);

            if (_ctlCurrent.HasNextButton)
            {
                btnNext.Text = _ctlCurrent.NextButtonText;
            }

            // A page with neither Back nor Next is treated as the last one: Cancel becomes Done
            // and loses its right margin.
            if (_ctlCurrent.HasBackButton ||
                _ctlCurrent.HasNextButton)
            {
                btnCancel.Content = LocalizeText("Cancel");
                btnCancel.Margin = new Thickness(0, 10, 30, 10);
            }
            else
            {
                btnCancel.Content = LocalizeText("Done");
                btnCancel.Margin = new Thickness(0, 10, 0, 10);
            }

            _ctlCurrent.ShowProperties();

            WpfUtil.EnableControls(_ctlCurrent.CanMoveNext, btnNext);
        }

        private void ctlCurrent_CanMoveNextChanged(object? sender, EventArgs e)
        {
            // Only the current page is subscribed, so _ctlCurrent is set whenever this runs.
            WpfUtil.EnableControls(_ctlCurrent!.CanMoveNext, btnNext);
        }

        private void ctlCurrent_MoveToStepRequest(object? sender, ObjectEventArgs<WizardPage> e)
        {
            LoadStep(e.Object);
        }

        private async void ctlCurrent_MoveNextRequest(object? sender, EventArgs e)
        {
            await MoveNext();
        }

        private void ctlCurrent_AsyncRequestStarted(object? sender, EventArgs e)
        {
            WpfUtil.EnableControls(false, btnNext, btnBack, btnCancel);
        }

        private void ctlCurrent_AsyncRequestCompleted(object? sender, EventArgs e)
        {
            WpfUtil.EnableControls(true, btnNext, btnBack, btnCancel);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            MovePrevious();
        }

        private async void btnNext_Click(object sender, RoutedEventArgs e)
        {
            await MoveNext();
        }

        private void MovePrevious()
        {
            if (_ctlCurrent != null &&
                _ctlCurrent.GetPreviousPage() != null)
            {
                LoadStep(_ctlCurrent.GetPreviousPage());
            }
        }

        private async Task MoveNext()
        {
            if (_ctlCurrent != null &&
                _ctlCurrent.Validate())
            {
                // Apply runs only after Validate succeeds and before the next page is worked out,
                // so the shared state is updated first.
                _ctlCurrent.Apply();

                WizardPage? next;

                if (_ctlCurrent.IsAsync)
                {
                    // The page itself is disabled too, so no input reaches it while MoveNextAsync
                    // is pending.
                    WpfUtil.EnableControls(false, btnNext, btnBack, btnCancel, _ctlCurrent);

                    Mouse.OverrideCursor = Cursors.Wait;

                    next = await _ctlCurrent.MoveNextAsync();

                    Mouse.OverrideCursor = null;

                    WpfUtil.EnableControls(true, btnNext, btnBack, btnCancel, _ctlCurrent);
                }
                else
                {
                    next = _ctlCurrent.MoveNext();
                }

                // A null next page leaves the current page on screen.
                if (next != null)
                {
                    // The back link lets MovePrevious return here. Pages reached through Back keep
                    // the link they already had.
                    next.SetPreviousPage(_ctlCurrent);
                    LoadStep(next);
                }
            }
        }

        public static void ShowPurchaseWizard()
        {
            var wnd = new PurchaseWizard();
            // ShowDialog blocks the caller until the wizard is closed.
            wnd.ShowDialog();
        }
    }
}
