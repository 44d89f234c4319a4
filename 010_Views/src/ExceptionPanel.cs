/*
 * Shows an exception and each of its inner exceptions as stacked ErrorPanel sections in a bordered
 * panel that scrolls vertically. ShowException clears first, so only one exception chain is shown
 * at a time. GetAllText joins the sections' error text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Errors;
using Views;

internal sealed class ExceptionPanel : UserControl
{
	private readonly Border border;
	private readonly StackPanel stackPanel = new StackPanel();

	public ExceptionPanel()
	{
		// Horizontal scrolling is disabled and the vertical bar appears only when needed.
		var scrollViewer = ControlFactory.CreateContentScroller(this.stackPanel,
			false,
			null,
			ScrollBarVisibility.Disabled,
			ScrollBarVisibility.Auto,
			null);

		this.border = ControlFactory.CreateBorder(scrollViewer,
			ResourceStrings.ResolveString(548603395),
			ResourceStrings.ResolveString(548538774),
			null, null, null, null);

		this.Content = this.border;
	}

	public void ShowException(Exception? exception)
	{
		this.ClearErrors();

		// A null exception leaves the panel empty.
		if (exception == null)
		{
			return;
		}

		// The outer exception's section has no top margin; inner ones get 5 on every side.
		var sectionControl = new ErrorPanel(
			new Error(exception, null),
			ErrorDisplayTarget.ErrorsDialog, null,
			string.Empty)
		{
			Margin = new Thickness(5, 0, 5, 5),
		};

		this.stackPanel.Children.Add(sectionControl);

		var innerException = exception.InnerException;

		// Walks the chain from outermost to innermost. Example: an exception with two nested inner
		// exceptions yields three sections.
		while (innerException != null)
		{
			sectionControl = new ErrorPanel(
					new Error(innerException, null),
					ErrorDisplayTarget.ErrorsDialog, null,
					string.Empty)
			{
				Margin = new Thickness(5),
			};

			this.stackPanel.Children.Add(sectionControl);

			innerException = innerException.InnerException;
		}
	}

	public void ClearErrors()
	{
		this.stackPanel.Children.Clear();
	}

	public string GetAllText()
	{
		var text = new System.Text.StringBuilder();

		var errorsContainer = this.stackPanel.Children.OfType<ErrorPanel>().ToList();

		// A blank line is placed only between entries. Three panels give two separators, and no
		// panels give an empty string.
		for (var pos = 0; pos <= errorsContainer.Count - 1; pos++)
		{
			text.Append(errorsContainer[pos].CurrentError().ToString());

			if (pos < errorsContainer.Count - 1)
			{
				text.AppendLine();
				text.AppendLine();
			}
		}

		return text.ToString();
	}
}
