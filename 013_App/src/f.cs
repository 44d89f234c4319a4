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

/// <summary>
/// Represents an editor item that shows an error of a project.
/// </summary>
internal sealed class ProjectErrorItem : EditorControlBase
{
	private ObjectEventHandler<Tuple<Error, Project>>? errorSelected;
	private static Type? itemType;
	/// <summary>
	/// Creates the item for the given error and project.
	/// </summary>
	public ProjectErrorItem(Error error, LauncherPanel panel, Project project, string? text) : base(error, panel, project, text)
	{
	}
}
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
/// <summary>
/// Hosts a grid inside a scroll viewer.
/// </summary>
internal sealed partial class GridHostControl : UserControl
{
	/// <summary>
	/// Scroll viewer that hosts the grid.
	/// </summary>
	protected readonly DragScrollViewer scrollViewer;
	private bool isLayoutCreated;
	/// <summary>
	/// Holds a link to inner content object that allows defining of a grid layout.
	/// </summary>
	protected readonly GridCanvas grid = new();
	private string message = string.Empty;
	/// <summary>
	/// Creates the control.
	/// </summary>
	public GridHostControl()
	{
		IsTabStop = false;
		// The grid is wrapped in the scroll viewer and becomes its content, with both scroll bars
		// shown only when needed.
		scrollViewer = ControlFactory.Create(grid, true, default, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
		// The grid gets the viewer as its scroll owner so that grid and viewer agree on scrolling.
		grid.ScrollOwner = scrollViewer;
		Content = scrollViewer;
		// FindResource throws if the brush cannot be found, so this resource must be available to
		// the control.
		Background = (Brush)FindResource("LightWindowBrush");
		SizeChanged += HandleSizeChanged;
	}
	/// <summary>
	/// Localized instruction text.
	/// </summary>
	public static string HeaderText = Localizer.Localize("ProjectInstructionsWhenSwitchedToVariableTab");
	/// <summary>
	/// Ensures the layout when keyboard focus within the control changes.
	/// </summary>
	protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
	{
		// The layout is ensured before the base handler runs, so the grid is ready when focus
		// reaches it.
		EnsureLayout();
		base.OnIsKeyboardFocusWithinChanged(e);
	}
	/// <summary>
	/// Gets or sets the columns of the grid.
	/// </summary>
	public ItemCollection Columns
	{
		get
		{
			return grid.Columns;
		}
		set
		{
			grid.Columns = value;
		}
	}
}
