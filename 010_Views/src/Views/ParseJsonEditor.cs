using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Views;

internal sealed class ParseJsonEditor : ActionItemBase, System.Windows.Markup.IComponentConnector
{
	internal ToggleSwitch keepOriginalColumnToggle;

	internal RadioButtonGroup parsingModeGroup;

	private bool contentLoaded;

	public ParseJsonEditor()
	{
		InitializeComponent();
		parsingModeGroup.SetEnumOptionsExcept((JsonParsingMode[])null);
	}
	public ParseJsonAction GetParseAction()
	{
		return (ParseJsonAction)base.Action;
	}
	public override void ShowProperties()
	{
		SetDontDeleteOriginalColumn(GetParseAction().DontDeleteOriginalColumn);
		SetParsingMode(GetParseAction().ParsingMode);
	}

	public override void Apply()
	{
		GetParseAction().DontDeleteOriginalColumn = GetDontDeleteOriginalColumn();
		GetParseAction().ParsingMode = GetParsingMode();
	}

	public override void GetPropertyChanges(NamedItemCollection changesObj)
	{
		if (GetParseAction() == null)
		{
			return;
		}
		if (GetDontDeleteOriginalColumn() != GetParseAction().DontDeleteOriginalColumn)
		{
			changesObj.AddItem(ResourceStrings.ResolveString(548644119), GetParseAction().DontDeleteOriginalColumn, GetDontDeleteOriginalColumn());
		}
		if (GetParsingMode() != GetParseAction().ParsingMode)
		{
			changesObj.AddItem(ResourceStrings.ResolveString(548631594), GetParseAction().ParsingMode, GetParsingMode());
		}
	}

	public override Size DialogSize => new Size(350.0, 200.0);

	private bool GetDontDeleteOriginalColumn()
	{
		return keepOriginalColumnToggle.IsChecked.Value;
	}

	private void SetDontDeleteOriginalColumn(bool value)
	{
		keepOriginalColumnToggle.IsChecked = value;
	}

	public JsonParsingMode GetParsingMode()
	{
		return (JsonParsingMode)parsingModeGroup.SelectedIndex;
	}

	public void SetParsingMode(JsonParsingMode mode)
	{
		parsingModeGroup.SelectedIndex = (int)mode;
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548644152), UriKind.Relative);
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
	void System.Windows.Markup.IComponentConnector.Connect(int b, object d)
	{
		switch (b)
		{
		case 1:
			keepOriginalColumnToggle = (ToggleSwitch)d;
			break;
		case 2:
			parsingModeGroup = (RadioButtonGroup)d;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
