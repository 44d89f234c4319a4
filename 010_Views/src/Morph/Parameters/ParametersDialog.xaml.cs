/*
 * Edits a provider's parameters in a resizable modal window that offers a simple and an advanced
 * editor, one visible at a time. Both editors work on a single clone of the provider's collection,
 * and switching modes first applies the visible editor so the other one shows its edits. Accept
 * asks the provider to validate the clone, and the advanced editor's evaluate callback passes the
 * clone to the provider. Closing by any route other than the OK and Cancel buttons first asks the
 * visible editor whether to save changes.
 */
namespace Morph.Parameters
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using Morph.CSContracts.Localization;
    using Morph.Wpf.Common.Utils;
    using Views;

    /// <summary>
    /// The dialog shows and edits the parameters of a parameters provider.
    /// </summary>
    internal partial class ParametersDialog : DialogWindowBase
    {
        #region Private Fields

		private readonly ParameterEditorBase _parametersProvider;
		/// <summary>
		/// Clone edited by both editors; the provider receives it through SetParameters in
		/// Evaluate.
		/// </summary>
		private readonly CSContracts.Parameters.ParameterCollection _parameters;
        /// <summary>
        /// Cleared by the OK and Cancel buttons so that their close skips the save prompt in
        /// OnClosing.
        /// </summary>
        private bool _shouldCheckChangesOnClosing = true;

		#endregion

        #region Constructors

        public ParametersDialog (ParameterEditorBase parametersProvider) : base()
        {
            InitializeComponent();
            _parametersProvider = parametersProvider;
            _parameters = _parametersProvider.GetParameters().Clone();
        }

        #endregion

        #region Protected Properties

        protected override bool HasMaximizeButton => true;

        #endregion

        #region Protected Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_shouldCheckChangesOnClosing)
            {
                // The result decides the close: false keeps the window open, true saves and then
                // requires validation, and null closes without saving.
                bool? result = AdvancedMode ? ctlAdvanced.PromptSaveChanges() : ctlSimple.PromptSaveChanges();
                if (result == false)
                {
                    e.Cancel = true;
                    return;
                }
                // Saving requires the parameters to validate; otherwise the window stays open.
                if (result == true && !Accept())
                {
                    e.Cancel = true;
                    return;
                }
            }
            SaveSettings();
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            ctlAdvanced.Close();
            base.OnClosed(e);
        }

		protected override void OnPreviewKeyDown (KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
                //  by default, cancel the dialog if pressing escape
                Close();
				// Handled stops Escape from going further, but Close still runs OnClosing, so
				// unsaved changes are still prompted for.
				e.Handled = true;
			}
			base.OnPreviewKeyDown(e);
		}

		#endregion

		#region Event Handlers

		private void window_Loaded (object sender, RoutedEventArgs e)
		{
			ctlAdvanced.EvaluateCallback = Evaluate;
			// Both editors are initialised with the same clone and provider.
			ctlAdvanced.Initialize(_parameters, _parametersProvider);
			ctlSimple.Initialize(_parameters, _parametersProvider);
			// AdvancedMode is restored here, before SetAvailabilityOfControls decides which editor
			// is visible, and the grid is shown only after that.
			ReadSettings();
            WpfUtil.SetVisibility(true, grid);
            SetAvailabilityOfControls();
            QuickTutorialManager.TryShowTip(ActionItem.ParametersDialog, this);
		}

        private void lnkTutorial_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenParameterTutorials();
        }

        private void btnMode_Click(object sender, RoutedEventArgs e)
        {
			if (_parameters == null)
			{
                return;
			}
			// The visible editor must apply successfully before switching; a failed apply leaves
			// the mode unchanged.
			if (AdvancedMode) 
			{
				if (!ctlAdvanced.Apply())
				{
					return;
				}
			} 
			else if (!ctlSimple.Apply())
			{
				return;
			}
			AdvancedMode = !AdvancedMode;
			SetAvailabilityOfControls();
			if (AdvancedMode)
			{
				// The newly visible editor re-reads the shared clone, picking up what the other
				// editor has just applied.
				ctlAdvanced.ShowParameters();
			}
			else
			{
				ctlSimple.ShowParameters();
			}
		}

		private void btnOk_Click (object sender, RoutedEventArgs e)
        {
			// Accept runs only after a successful apply, so validation sees the applied values.
			if ((AdvancedMode ? ctlAdvanced.Apply() : ctlSimple.Apply()) && Accept())
			{
				// The dialog closes with true once the editor has applied and the parameters
				// validate.
				_shouldCheckChangesOnClosing = false;
				DialogResult = true;
			}
		}

		private void btnCancel_Click (object sender, RoutedEventArgs e)
		{
            _shouldCheckChangesOnClosing = false;
            DialogResult = false;
		}

		#endregion

		#region Private Methods

		private void SetAvailabilityOfControls ()
		{
			btnMode.Content = AdvancedMode ? LocalizeText("BtnParamsModeSimple")
				: LocalizeText("BtnParamsModeAdvanced");
			WpfUtil.SetVisibility(AdvancedMode, ctlAdvanced);
			WpfUtil.SetVisibility(!AdvancedMode, ctlSimple);
		}

		private bool Accept ()
		{
			// Only a false result rejects; any other result counts as accepted.
			return _parametersProvider.ValidateParameters(_parameters) != false;
		}

		private void Evaluate ()
		{
			_parametersProvider.SetParameters(_parameters);
		}

		#endregion

		#region Private Properties

		private bool AdvancedMode { get; set; }

		#endregion

		#region Private Methods

		private void ReadSettings ()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.ParametersDialogConfiguration.GetId());
			AdvancedMode = Global.Configuration.ParametersDialogConfiguration.GetAdvancedMode();
			ctlAdvanced.ReadSettings();
		}

		private void SaveSettings ()
		{
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.ParametersDialogConfiguration.GetId());
            Global.Configuration.ParametersDialogConfiguration.SetAdvancedMode(AdvancedMode);
			ctlAdvanced.SaveSettings();
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Shows the parameters dialog.
		/// </summary>
		/// <param name="provider">The provider of the parameters collection</param>
		/// <returns>Whether the dialog was confirmed</returns>
		public static bool ShowParametersDialog (ParameterEditorBase? provider = default)
		{
            provider ??= ModelParameterUpdater.GetInstance();
            var dialog = new ParametersDialog(provider);
            // True only when the OK button closed the dialog.
            return dialog.ShowDialog() == true;
        }

        #endregion
    }
}
