using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

namespace Editors
{
	internal sealed class RenameSheetPage : CommandEditorBase, IComponentConnector
	{
		internal TypifiedTextEditor currentNameEditor;

		internal TypifiedTextEditor newNameEditor;

		private bool contentLoaded;

		public RenameSheetPage(ExcelCommandRenameSheet action)
			: base(action)
		{
			InitializeComponent();
			currentNameEditor.ShowValueList();
			newNameEditor.HideValueList();
		}

		public ExcelCommandRenameSheet GetCommand()
		{
			return (ExcelCommandRenameSheet)(object)GetBaseCommand();
		}

		public override void LoadFromCommand()
		{
			SetCurrentName(GetCommand().CurrentName.Clone());
			SetNewName(GetCommand().NewName.Clone());
			FillSheetNamesAsync();
		}

		public override void CollectChanges(ChangeRecorder changes)
		{
			if (!GetCurrentName().Equals(GetCommand().CurrentName))
			{
				changes.RecordChange(GetCommand(), StringTable.Get(1647255595), GetCommand().CurrentName, GetCurrentName());
			}
			if (!GetNewName().Equals(GetCommand().NewName))
			{
				changes.RecordChange(GetCommand(), StringTable.Get(1647259467), GetCommand().NewName, GetNewName());
			}
		}

		public override void SaveToCommand()
		{
			GetCommand().CurrentName = GetCurrentName();
			GetCommand().NewName = GetNewName();
		}

		public override bool Validate()
		{
			if (!currentNameEditor.ValidateRequired(StringTable.Get(1647255609), null))
			{
				return false;
			}
			if (!newNameEditor.ValidateRequired(StringTable.Get(1647259372), null))
			{
				return false;
			}
			string text = ExportExcelAction.ValidateWorksheetName(GetNewName().GetTextValue(((ActionBase)Action).Module.Parameters, GetTextContext()));
			if (!string.IsNullOrEmpty(text))
			{
				newNameEditor.FocusEditor();
				MessageDialog.ShowError(text, this);
				return false;
			}
			return true;
		}

		public override async void FillSheetNamesAsync()
		{
			if (GetCurrentName().HasValue && GetCurrentName().Type == TypifiedTextType.Static)
			{
				currentNameEditor.SetItems(new List<string> { GetCurrentName().Value });
			}
			var sheetNamesTask = GetSheetNamesLoader()?.Invoke();
			if (sheetNamesTask == null)
			{
				return;
			}
			List<string> sheetNames = await sheetNamesTask;
			currentNameEditor.SetItems(sheetNames);
		}

		private TypifiedText GetCurrentName()
		{
			return currentNameEditor.TypifiedText;
		}

		private void SetCurrentName(TypifiedText value)
		{
			currentNameEditor.SetValue(value, GetTextContext());
		}

		private TypifiedText GetNewName()
		{
			return newNameEditor.TypifiedText;
		}

		private void SetNewName(TypifiedText value)
		{
			newNameEditor.SetValue(value, GetTextContext());
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocater = new Uri(StringTable.Get(1647255630), UriKind.Relative);
				Application.LoadComponent(this, resourceLocater);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				currentNameEditor = (TypifiedTextEditor)target;
				break;
			case 2:
				newNameEditor = (TypifiedTextEditor)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}
	}
}
