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
