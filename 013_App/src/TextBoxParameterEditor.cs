using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Scheduler;

internal static class CheckBoxPredicates
{
}
/// <summary>
/// Visual editor for text values.
/// </summary>
internal sealed partial class TextBoxParameterEditor : ParameterEditorBase2
{
	/// <summary>
	/// Backing field for value textbox.
	/// </summary>
	private readonly PathTextBox textBox;
	/// <summary>
	/// Creates the editor with its value textbox.
	/// </summary>
	public TextBoxParameterEditor()
	{
		textBox = new()
		{
			Height = 24
		};
		// The handler is attached before BuildLayout, so text changes made during setup already
		// reach it.
		textBox.TextChanged += HandleTextChanged;
		BuildLayout(true, textBox);
	}
	/// <summary>
	/// Gets or sets the parameter connected to this editor.
	/// </summary>
	public override ParameterBase? Parameter
	{
		get
		{
			return base.Parameter;
		}
		set
		{
			// The base setter runs first so that the parameter is stored before its value is
			// copied into the text box.
			base.Parameter = value;
			// With a null parameter the text box keeps its current text instead of being cleared.
			if(null != base.Parameter)
			{
				Value = base.Parameter.Value;
			}
		}
	}
	/// <summary>
	/// Gets or sets the value for this editor.
	/// </summary>
	public override string? Value
	{
		get
		{
			return textBox.GetPathText();
		}
		set
		{
			textBox.SetPathText(value);
		}
	}
	/// <summary>
	/// Gets or sets a value indicating whether the value textbox is read only or not.
	/// </summary>
	public override bool IsReadOnly
	{
		get
		{
			return textBox.GetIsReadOnly();
		}
		set
		{
			textBox.SetReadOnly(value);
		}
	}
}
