/*
 * Edits a rename-sheet command with two typified-text editors: the current sheet name is edited
 * through choices only and the new name as text only. LoadValues copies the command's values into
 * the editors and starts loading sheet-name suggestions. ValidateInput checks both editors, then
 * checks the resolved new name against worksheet naming rules. RegisterModifiedFocusedValue logs
 * each changed value against the command, and ApplyValues writes the editor values back.
 */
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace App.Views
{
	/// <summary>Interaction logic for RenameSheetDialog.xaml</summary>
	internal sealed partial class RenameSheetDialog
	{
		///	<summary>Default ctor.</summary>
		public RenameSheetDialog(ExcelCommandRenameSheet cmd)
			: base(cmd)
		{
			this.InitializeComponent();
			this.CurrentNameEditor.HideTextMode();
			this.NewNameEditor.HideChoiceMode();
		}

		/// <inheritdoc/>
		public ExcelCommandRenameSheet GetCommand()
		{
			return (ExcelCommandRenameSheet)this.GetBaseCommand();
		}

		/// <inheritdoc/>
		public override void LoadValues()
		{
			// Clones are bound, so editing leaves the command as it is until ApplyValues, and
			// RegisterModifiedFocusedValue can still compare against the command's values.
			this.SetCurrentName(this.GetCommand().CurrentName.Clone());
			this.SetNewName(this.GetCommand().NewName.Clone());

			// This is not awaited because the method is async void, so suggestions can arrive
			// after LoadValues returns.
			this.PopulateSuggestionsAsync();
		}

		/// <inheritdoc/>
		public override void RegisterModifiedFocusedValue(ChangeRecorder context)
		{
			// Each name is logged only when it differs, with the command's value as the old value
			// and the editor's value as the new one.
			if (!this.GetCurrentName().Equals(this.GetCommand().CurrentName))
			{
				context.LogSetProperty(this.GetCommand(), Tie.CurrentName_SetPropertyDescFormat, this.GetCommand().CurrentName, this.GetCurrentName());
			}

			if (!this.GetNewName().Equals(this.GetCommand().NewName))
			{
				context.LogSetProperty(this.GetCommand(), Tie.NewName_SetPropertyDescFormat, this.GetCommand().NewName, this.GetNewName());
			}
		}

		/// <inheritdoc/>
		public override void ApplyValues()
		{
			this.GetCommand().CurrentName = this.GetCurrentName();
			this.GetCommand().NewName = this.GetNewName();
		}

		/// <inheritdoc/>
		public override bool ValidateInput()
		{
			if (!this.CurrentNameEditor.ValidateInput(Tie.CurrentNameTitle, null))
			{
				return false;
			}

			if (!this.NewNameEditor.ValidateInput(Tie.NewNameTitle, null))
			{
				return false;
			}

			// The new name is first resolved to text using the module parameters and metadata,
			// then checked; a non-empty message means it is invalid and puts focus on the editor.
			string nameError = ExportExcelAction.ValidateWorksheetName(this.GetNewName().GetTextValue(((ActionBase)this.Action).Module.Parameters, this.GetMetaDataset()));
			if (!string.IsNullOrEmpty(nameError))
			{
				this.NewNameEditor.FocusEditor();
				MessageDialogs.ShowError(nameError, this);
				return false;
			}

			return true;
		}

		/// <inheritdoc/>
		public override async void PopulateSuggestionsAsync()
		{
			// An exact current name is offered at once so that the selector has an option while
			// the fill-in list loads.
			if (this.GetCurrentName().HasValue && this.GetCurrentName().Type == TypifiedTextType.Exact)
			{
				this.CurrentNameEditor.SetPrimaryOptions(new List<string> { this.GetCurrentName().Value });
			}

			// The awaited list replaces the early option. If there is no fill-in function, the
			// early option is kept as it is.
			var fillInValuesTask = this.GetFillInValuesFunction()?.Invoke();
			if (fillInValuesTask == null)
			{
				return;
			}

			// The await resumes on the UI thread, so the editor can be updated directly.
			List<string> availableWorksheetNames = await fillInValuesTask;
			this.CurrentNameEditor.SetPrimaryOptions(availableWorksheetNames);
		}

		private TypifiedText GetCurrentName()
		{
			return this.CurrentNameEditor.TypifiedText;
		}

		private void SetCurrentName(TypifiedText currentName)
		{
			this.CurrentNameEditor.BindWithMetaData(currentName, this.GetMetaDataset());
		}

		private TypifiedText GetNewName()
		{
			return this.NewNameEditor.TypifiedText;
		}

		private void SetNewName(TypifiedText newName)
		{
			this.NewNameEditor.BindWithMetaData(newName, this.GetMetaDataset());
		}
	}
}
