using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

namespace Editors
{
	internal sealed partial class OneDriveListFilesPage : CommandEditorBase2, IComponentConnector
	{
		internal TypifiedTextEditor pathEditor;

		internal FileColumnSelector columnsEditor;

		private bool contentLoaded;

		public OneDriveListFilesPage(OneDriveCommandListFiles action)
			: base(action)
		{
			InitializeComponent();
			pathEditor.HideValueList();
			pathEditor.AddButton(AppHost.GetIcon(StringTable.Get(1647308473)), StringTable.Get(1647253236), EditPath);
		}

		public OneDriveCommandListFiles GetCommand()
		{
			return (OneDriveCommandListFiles)(object)GetBaseCommand();
		}

		public override void LoadFromCommand()
		{
			SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
			columnsEditor.Load(GetCommand().Columns, FileColumn.ModifiedDateTimeUtc);
			ResetFolderState();
		}

		public override void CollectChanges(ChangeRecorder changes)
		{
			if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
			{
				changes.RecordChange(GetCommand(), StringTable.Get(1647253287), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
			}
			if (!GetCommand().Columns.SequenceEqual(GetColumns()))
			{
				changes.RecordChange(GetCommand(), StringTable.Get(1647297181), GetCommand().Columns, GetColumns());
			}
		}

		public override void SaveToCommand()
		{
			GetCommand().RemoteFolderPath = GetRemoteFolderPath();
			GetCommand().Columns = GetColumns();
		}

		public override bool Validate()
		{
			if (!columnsEditor.ValidateSelection(StringTable.Get(1647302802)))
			{
				return false;
			}
			return true;
		}

		public override void ResetFolderState()
		{
			pathEditor.SetAvailableParameters(GetAvailableParameters());
		}

		private string EditPath(string value)
		{
			return EditValue(value, false, false);
		}

		private TypifiedText GetRemoteFolderPath()
		{
			return pathEditor.TypifiedText;
		}

		private void SetRemoteFolderPath(TypifiedText value)
		{
			pathEditor.SetValue(value, GetTextContext());
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocater = new Uri(StringTable.Get(1647260418), UriKind.Relative);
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
				pathEditor = (TypifiedTextEditor)target;
				break;
			case 2:
				columnsEditor = (FileColumnSelector)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}
	}
}
