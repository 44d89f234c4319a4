using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts.Actions.Verify;

namespace Views;

internal sealed class ValueContentVerificationEditor : VerifyActionPanelBase, System.Windows.Markup.IComponentConnector
{
	internal VerificationContentPanel contentTypeSelector;

	internal ToggleSwitch allowEmptyValuesToggle;

	internal ToggleSwitch allowErrorValuesToggle;

	private bool contentLoaded;

	public ValueContentVerificationEditor(VerificationBase verification)
		: base(verification)
	{
		InitializeComponent();
	}

	private ValueContentVerification GetValueVerification()
	{
		return (ValueContentVerification)GetVerification();
	}

	public override void Initialize()
	{
		contentTypeSelector.SetContentType(GetValueVerification().ContentType);
		SetAllowEmptyValues(GetValueVerification().AllowEmptyValues);
		SetAllowErrorValues(GetValueVerification().AllowErrorValues);
	}

	public override void ApplyPropertyChanges(NamedItemCollection changes)
	{
		contentTypeSelector.CollectChanges(changes);
		if (GetAllowEmptyValues() != GetValueVerification().AllowEmptyValues)
		{
			changes.AddItem(GetValueVerification(), ResourceStrings.ResolveString(548629599), GetValueVerification().AllowEmptyValues, GetAllowEmptyValues());
		}
		if (GetAllowErrorValues() != GetValueVerification().AllowErrorValues)
		{
			changes.AddItem(GetValueVerification(), ResourceStrings.ResolveString(548662709), GetValueVerification().AllowErrorValues, GetAllowErrorValues());
		}
	}

	public override void Reset()
	{
		contentTypeSelector.ApplyChanges();
		GetValueVerification().AllowEmptyValues = GetAllowEmptyValues();
		GetValueVerification().AllowErrorValues = GetAllowErrorValues();
	}

	public bool GetAllowEmptyValues()
	{
		return allowEmptyValuesToggle.IsChecked.Value;
	}

	public void SetAllowEmptyValues(bool value)
	{
		allowEmptyValuesToggle.IsChecked = value;
	}

	public bool GetAllowErrorValues()
	{
		return allowErrorValuesToggle.IsChecked.Value;
	}

	public void SetAllowErrorValues(bool value)
	{
		allowErrorValuesToggle.IsChecked = value;
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548662273), UriKind.Relative);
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
			contentTypeSelector = (VerificationContentPanel)d;
			break;
		case 2:
			allowEmptyValuesToggle = (ToggleSwitch)d;
			break;
		case 3:
			allowErrorValuesToggle = (ToggleSwitch)d;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
