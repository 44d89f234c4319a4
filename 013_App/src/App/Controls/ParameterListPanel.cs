using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls;

#region ParameterListPanel

internal sealed class ParameterListPanel : StackPanel
{
	private Project? _project;

	private JobParameterList? _stepModules;

	public ParameterListPanel()
	{
	}

	/// <summary>
	/// Handlers are detached before the children are cleared, so discarded editors no longer write
	/// into the entries.
	/// </summary>
	private void AddParameterControl()
	{
		foreach (ParameterValueControl parameterEditor in this.Children.OfType<ParameterValueControl>())
		{
			parameterEditor.RemoveValueChanged(new EventHandler(this.ParameterEditor_ValueChanged));
		}

		this.Children.Clear();

		// With no entries or no project the panel stays empty.
		if (CollectionUtil.IsListNullOrEmpty(this._stepModules) || this._project == null)
		{
			return;
		}

		foreach (NameValueSetting stepModule in this._stepModules)
		{
			// Entries with no matching start parameter get a missing-value row instead of an
			// editor, and Validate skips those rows.
			ParameterBase? parameter = this._project.StartModule.Parameters.FindByName(stepModule.Name);
			if (parameter != null)
			{
				ParameterValueControl parameterEditor = JobParameterEditor.CreateValueEditor(parameter);
				parameterEditor.SetLabel(parameter.DisplayName);
				parameterEditor.SetParameterForAdditionalData(parameter);
				parameterEditor.Tag = stepModule;
				parameterEditor.SetProjectPath(this._project.FilePath);
				parameterEditor.Margin = new Thickness(0, 5, 0, 5);
				parameterEditor.SetNote(parameter.Note);
				// The value is set before the change handler is attached, so loading does not
				// write back into the entry.
				parameterEditor.Value = stepModule.Value;
				parameterEditor.AddValueChanged(new EventHandler(this.ParameterEditor_ValueChanged));
				if (!string.IsNullOrEmpty(stepModule.GetMissingReplacementOption()))
				{
					parameterEditor.SetMissingReplacementType(stepModule.GetMissingReplacementOption());
				}
				this.Children.Add(parameterEditor);
			}
			else
			{
				StackPanel stackPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
				System.Windows.Media.ImageSource? ims = IconLoader.GetImage(ResourceStrings.Get(-1182738598));
				System.Windows.Controls.Image img = ControlFactory.CreateImage(ims, 16, 16, new System.Windows.Thickness(0, 5, 0, 5), HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
				stackPanel.Children.Add(img);
				System.Windows.Controls.TextBlock txt = ControlFactory.CreateTextBlock(ContractsUtil.FormatAsMissing(stepModule.Name, true), new System.Windows.Thickness(5, 0, 5, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, true, false, null, null);
				stackPanel.Children.Add(txt);
				this.Children.Add(stackPanel);
			}
		}
	}

	public void SetProject(Project project)
	{
		this._project = project;
	}

	/// <summary>
	/// Stops at the first editor that fails. Editors before it have already run
	/// AppendControlToParent.
	/// </summary>
	public bool Validate()
	{
		foreach (ParameterValueControl parameterEditor in this.Children.OfType<ParameterValueControl>())
		{
			if (!parameterEditor.Validate(null))
			{
				return false;
			}
			parameterEditor.AppendControlToParent();
		}
		return true;
	}

	private void ParameterEditor_ValueChanged(object? sender, EventArgs e)
	{
		ParameterValueControl parameterEditor = (ParameterValueControl)sender!;

		NameValueSetting? stepModule = parameterEditor.Tag as NameValueSetting;
		if (stepModule != null)
		{
			stepModule.Value = parameterEditor.Value;
		}		
	}

	public JobParameterList? GetEntries()
	{
		return _stepModules;
	}

	/// <summary>
	/// Rebuilds every editor. SetProject must be called first, or the panel stays empty.
	/// </summary>
	public void SetEntries(JobParameterList? value)
	{
		_stepModules = value;
		this.AddParameterControl();
	}
}
#endregion

