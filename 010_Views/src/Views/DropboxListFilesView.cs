namespace Views;

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

using DropboxCommandListFiles = Morph.CSContracts.Commands.DropboxCommandListFiles;

internal sealed partial class DropboxListFilesView : CommandPageBase2, IComponentConnector {
	internal ParameterEditor2 RemoteFolderPathBox;
	internal EnumOptionsEditor ColumnsEditor;
	internal SubfolderToggle IncludeSubfoldersToggle;
	private bool contentLoaded = false;
	public DropboxListFilesView(DropboxCommandListFiles command) : base(command) {
		InitializeComponent();
		RemoteFolderPathBox.Setup();
		RemoteFolderPathBox.AddButton(Morph.Global.GetImageSource(LocalizedText.Get(-1438940998)), LocalizedText.Get(-1438940960), (string path) => {
			return BrowseRemoteFolder(path, false, false);
		});
	}
	public DropboxCommandListFiles GetCommand() {
		return (DropboxCommandListFiles)GetBaseCommand();
	}
	public override void GetPropertyChanges(ChangeCollector changes) {
		if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath)) {
			changes.Add(GetCommand(), LocalizedText.Get(-1438995528), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
		}
		if (!System.Linq.Enumerable.SequenceEqual(GetCommand().Columns, GetColumns())) {
			changes.Add(GetCommand(), LocalizedText.Get(-1438933841), GetCommand().Columns, GetColumns());
		}
		if (GetIncludeSubfolders() != GetCommand().IncludeSubfolders) {
			changes.Add(LocalizedText.Get(-1438995222), GetCommand().IncludeSubfolders, GetIncludeSubfolders());
		}
	}
	public override void Apply() {
		GetCommand().RemoteFolderPath = GetRemoteFolderPath();
		GetCommand().Columns = GetColumns();
		GetCommand().IncludeSubfolders = GetIncludeSubfolders();
	}
	public override void RefreshView() {
		RemoteFolderPathBox.SetParameters(GetParameters());
	}
	private Morph.CSContracts.TypifiedText GetRemoteFolderPath() {
		return RemoteFolderPathBox.TypifiedText;
	}
	private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText path) {
		RemoteFolderPathBox.SetTypifiedText(path, GetParameterContext());
	}
	private bool GetIncludeSubfolders() {
		return IncludeSubfoldersToggle.IsChecked.Value;
	}
	private void SetIncludeSubfolders(bool include) {
		IncludeSubfoldersToggle.IsChecked = include;
	}
	private void OnRefreshRequested(object sender, RoutedEventArgs e) {
		RefreshView();
	}
	[DebuggerNonUserCode()]
	[GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
	public void InitializeComponent() {
		if (contentLoaded) {
			return;
		}
		contentLoaded = true;
		System.Uri resourceLocator = new(LocalizedText.Get(-1438982623), System.UriKind.Relative);
		Application.LoadComponent(this, resourceLocator);
	}
	[DebuggerNonUserCode()]
	[GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
	internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
		return System.Delegate.CreateDelegate(delegateType, this, handler);
	}
	[DebuggerNonUserCode()]
	[GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target) {
		switch (connectionId) {
		case 1:
			RemoteFolderPathBox = (ParameterEditor2)target;
			break;
		case 2:
			ColumnsEditor = (EnumOptionsEditor)target;
			break;
		case 3:
			IncludeSubfoldersToggle = (SubfolderToggle)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
