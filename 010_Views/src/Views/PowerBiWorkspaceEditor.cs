using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class PowerBiWorkspaceEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
{
	private Morph.CSContracts.MetaDataset metaDataset;

	private bool suppressEvents;

	private Morph.CSContracts.Actions.PowerBiWorkspaceDefinition workspaceDefinition;

	private Morph.CSContracts.DataConnectors.PowerBiDataConnector dataConnector;

	private readonly PowerBiLoader workspaceLoader = new PowerBiLoader();

	internal System.Windows.Controls.ColumnDefinition toggleColumn;

	internal ToggleSwitch sharedWorkspaceToggle;

	internal ParameterEditor2 workspaceNameBox;

	private bool contentLoaded;

	/// <summary>
	/// Initializes a new instance of the PowerBiWorkspaceEditor class.
	/// </summary>
	public PowerBiWorkspaceEditor()
	{
		InitializeComponent();
		workspaceNameBox.HideListOption();
		workspaceNameBox.SetParameterKind(HelperKind.Pick);
		workspaceNameBox.SetTitle(ResourceStrings.ResolveString(548650250));
		workspaceNameBox.SetPattern(ResourceStrings.ResolveString(548650293));
		workspaceNameBox.SetDataLoader(async () => await workspaceLoader.LoadWorkspacesAsync(dataConnector));
		workspaceNameBox.SetPickAction(ReloadWorkspaces);
	}
	public Morph.CSContracts.MetaDataset GetMetaDataset()
	{
		return metaDataset;
	}
	public void SetMetaDataset(Morph.CSContracts.MetaDataset b)
	{
		metaDataset = b;
	}
	public void LoadDefinition()
	{
		suppressEvents = true;
		SetSharedWorkspace(workspaceDefinition.UseSharedWorkspace);
		SetSharedWorkspaceName(workspaceDefinition.SharedWorkspaceName.Clone());
		suppressEvents = false;
		UpdateVisibility();
	}
	public void CollectChanges(NamedItemCollection b)
	{
		if (IsSharedWorkspace() != workspaceDefinition.UseSharedWorkspace)
		{
			b.AddItem(workspaceDefinition, ResourceStrings.ResolveString(548650191), workspaceDefinition.UseSharedWorkspace, IsSharedWorkspace());
		}
		if (IsSharedWorkspace() && !GetSharedWorkspaceName().Equals(workspaceDefinition.SharedWorkspaceName))
		{
			b.AddItem(workspaceDefinition, ResourceStrings.ResolveString(548650230), workspaceDefinition.SharedWorkspaceName, GetSharedWorkspaceName());
		}
	}
	public void ApplyToDefinition()
	{
		workspaceDefinition.UseSharedWorkspace = IsSharedWorkspace();
		workspaceDefinition.SharedWorkspaceName = GetSharedWorkspaceName();
	}
	public void UpdateVisibility()
	{
		WpfUtil.SetVisibility(IsSharedWorkspace(), workspaceNameBox);
		workspaceNameBox.SetPickEnabled(IsAuthorized());
	}
	public string GetWorkspaceName()
	{
		try
		{
			if (!IsSharedWorkspace())
			{
				return string.Empty;
			}
			string textValue = workspaceNameBox.TypifiedText.GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset(), false);
			if (string.IsNullOrEmpty(textValue))
			{
				MessageDialogs.ShowError(ResourceStrings.ResolveString(548650140), Window.GetWindow(this));
				return null;
			}
			return textValue;
		}
		catch (Exception ex)
		{
			MessageDialogs.ShowError(ResourceStrings.ResolveString(548650165) + ex.Message, Window.GetWindow(this));
			return null;
		}
	}
	public bool TryGetWorkspaceName(out string b, out string d)
	{
		b = null;
		d = null;
		try
		{
			if (!IsSharedWorkspace())
			{
				b = string.Empty;
				return true;
			}
			b = workspaceNameBox.TypifiedText.GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset(), false);
			if (string.IsNullOrEmpty(b))
			{
				d = ResourceStrings.ResolveString(548650140);
				return false;
			}
			return true;
		}
		catch (Exception ex)
		{
			d = ResourceStrings.ResolveString(548650165) + ex.Message;
			return false;
		}
	}
	private void OnSharedWorkspaceToggled(object b, RoutedEventArgs d)
	{
		if (!suppressEvents)
		{
			UpdateVisibility();
			EventHandler eventHandler = WorkspaceChanged;
			eventHandler?.Invoke(this, EventArgs.Empty);
		}
	}
	private void OnWorkspaceNameChanged(object b, EventArgs d)
	{
		if (!suppressEvents)
		{
			UpdateVisibility();
			EventHandler eventHandler = WorkspaceChanged;
			eventHandler?.Invoke(this, EventArgs.Empty);
		}
	}
	public bool IsValid()
	{
		return !IsSharedWorkspace() || (GetSharedWorkspaceName() != null && GetSharedWorkspaceName().HasValue);
	}
	private bool IsSharedWorkspace()
	{
		return sharedWorkspaceToggle.IsChecked.Value;
	}
	private void SetSharedWorkspace(bool b)
	{
		sharedWorkspaceToggle.IsChecked = b;
	}
	private Morph.CSContracts.TypifiedText GetSharedWorkspaceName()
	{
		return workspaceNameBox.TypifiedText;
	}
	private void SetSharedWorkspaceName(Morph.CSContracts.TypifiedText b)
	{
		workspaceNameBox.SetValueWithColumns(b, GetMetaDataset());
	}
	public GridLength ToggleColumnWidth
	{
		get
		{
			return toggleColumn.Width;
		}
		set
		{
			toggleColumn.Width = value;
		}
	}
	public Morph.CSContracts.Actions.PowerBiWorkspaceDefinition GetWorkspaceDefinition()
	{
		return workspaceDefinition;
	}
	public void SetWorkspaceDefinition(Morph.CSContracts.Actions.PowerBiWorkspaceDefinition b)
	{
		workspaceDefinition = b;
		LoadDefinition();
	}
	public Morph.CSContracts.DataConnectors.PowerBiDataConnector DataConnector
	{
		get
		{
			return dataConnector;
		}
		set
		{
			dataConnector = value;
			UpdateVisibility();
		}
	}
	private bool IsAuthorized()
	{
		if (dataConnector != null)
		{
			return dataConnector.WasAuthorized;
		}
		return false;
	}
	public void ReloadWorkspaces()
	{
		workspaceLoader?.CancelWorkspaces();
	}
	public event EventHandler WorkspaceChanged;
	protected void OnChanged(System.EventArgs e)
	{
		EventHandler eventHandler = this.WorkspaceChanged;
		eventHandler?.Invoke(this, e);
	}
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548650061), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	internal Delegate CreateHandlerDelegate(Type type, string invokeMethodName)
	{
		return Delegate.CreateDelegate(type, this, invokeMethodName);
	}
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int b, object d)
	{
		switch (b)
		{
		case 1:
			toggleColumn = (ColumnDefinition)d;
			break;
		case 2:
			sharedWorkspaceToggle = (ToggleSwitch)d;
			sharedWorkspaceToggle.Click += OnSharedWorkspaceToggled;
			break;
		case 3:
			workspaceNameBox = (ParameterEditor2)d;
			workspaceNameBox.ValueChanged += OnWorkspaceNameChanged;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
