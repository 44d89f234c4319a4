/*
 * Edits the column-values separator of a catalog column command on top of the shared catalog item
 * editor. ReadCommand loads a copy of the command's separator into the separator control and
 * WriteCommand stores the control's value back, so edits stay off the command until written.
 * ApplyCommandState ties the control's enabled state to whether results are computed or the editor
 * is read-only. The two toggle buttons back the reload-on-completion and always-prompt flags, and
 * each flag is cleared when its button is disabled.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.Wpf.Common.Utils;

namespace Views
{
	internal sealed partial class CatalogColumnEditor
	{
		public CatalogColumnEditor(CatalogItemCommandBase feature) :
			base(feature)
		{
			InitializeComponent();
		}

		public new CatalogItemColumnCommand GetCommand()
		{
			return (CatalogItemColumnCommand)base.GetCommand();
		}

		public override void ReadCommand()
		{
			base.ReadCommand();
			// Cloned so edits in the control do not change the command's separator before
			// WriteCommand runs.
			setColumnValuesSeparator(GetCommand().ColumnValuesSeparator.Clone());
		}

		public override void WriteCommand()
		{
			base.WriteCommand();
			GetCommand().ColumnValuesSeparator = getColumnValuesSeparator();
		}

        public override bool ShouldRunAction(Action action = null)
        {
            // Base checks run first; the separator is validated only if they pass.
            if (!base.ShouldRunAction(action))
            {
                return false;
            }
            return textSeparatorControl.Validate(action);
        }

        public override void ApplyCommandState(CatalogItemCommandActionType? actionType, CatalogResultType? newState, bool isReadOnly)
        {
            base.ApplyCommandState(actionType, newState, isReadOnly);
            // A null newState counts as not computed. Example: newState null and isReadOnly false
            // disables the control and resets the separator to NoSeparator.
            var actionResultsAreComputed = newState.HasValue && CatalogResultBase.IsComputed(newState.Value);
            WpfUtil.EnableControls(actionResultsAreComputed || isReadOnly, textSeparatorControl);
            if (!actionResultsAreComputed && !isReadOnly)
            {
                setColumnValuesSeparator(new TextSeparator(TextSeparatorType.NoSeparator));
            }
        }

		private TextSeparator getColumnValuesSeparator()
		{
			return textSeparatorControl.TextSeparator;
		}

        private void setColumnValuesSeparator(TextSeparator value)
        {
            textSeparatorControl.TextSeparator = value;
        }

        protected override void SetIsRunCommand(bool value)
        {
            WpfUtil.EnableControls(value, positiveButton);
            if (!value)
            {
                SetReloadOnCompletion(false);
            }
        }

        protected override void SetIsRefreshable(bool value)
        {
            WpfUtil.EnableControls(value, negativeButton);
            if (!value)
            {
                SetAlwaysPrompt(false);
            }
        }

        protected override bool GetReloadOnCompletion()
        {
            // IsChecked must hold a value here; reading Value on a null bool? throws.
            return positiveButton.IsChecked!.Value;
        }

        protected override void SetReloadOnCompletion(bool value)
        {
            positiveButton.IsChecked = value;
        }

        protected override bool GetAlwaysPrompt()
        {
            return negativeButton.IsChecked!.Value;
        }

        protected override void SetAlwaysPrompt(bool value)
        {
            negativeButton.IsChecked = value;
        }
    }
}
