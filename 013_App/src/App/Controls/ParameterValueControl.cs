using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Parameters;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

/// <summary>
/// The value editor of one job parameter in the launcher, as JobParameterEditor.CreateValueEditor makes it for the
/// project job dialog and the run tab's ParameterListPanel: one of the Morph.Parameters value controls, shown under
/// the parameter's label and above its note, and above the error a run found in the value, if any. A value control
/// sets its inner editor as Content; this control keeps that editor in the second row of its own layout.
/// </summary>
internal abstract class ParameterValueControl : ParameterValueControlBase
{
    private readonly Grid _layout = new Grid();
    private readonly Border _editorHost = new Border();
    private readonly TextBlock _label;
    private readonly NoteViewControl _note;
    private readonly TextBlock _error;
    private ParameterBase _parameter;

    protected ParameterValueControl()
    {
        WpfUtil.AddGridRows(_layout, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto);

        _label = ControlFactory.CreateTextBlock(string.Empty, new Thickness(0, 0, 0, 5), HorizontalAlignment.Stretch,
            VerticalAlignment.Center, false, true, false, null, null);
        WpfUtil.SetVisibility(false, _label);
        WpfUtil.AddToGrid(_label, _layout, 0, 0);

        WpfUtil.AddToGrid(_editorHost, _layout, 0, 1);

        _note = new NoteViewControl { Margin = new Thickness(0, 3, 0, 0) };
        WpfUtil.SetVisibility(false, _note);
        WpfUtil.AddToGrid(_note, _layout, 0, 2);

        _error = ControlFactory.CreateTextBlock(string.Empty, new Thickness(0, 3, 0, 0), HorizontalAlignment.Stretch,
            VerticalAlignment.Center, false, true, false, null, null);
        _error.Foreground = System.Windows.Media.Brushes.Red;
        WpfUtil.SetVisibility(false, _error);
        WpfUtil.AddToGrid(_error, _layout, 0, 3);

        Content = _layout;
    }

    /// <summary>
    /// The editor a value control sets as its Content goes into the editor row.
    /// </summary>
    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        if (newContent != _layout && newContent is UIElement editor)
        {
            Content = _layout;
            _editorHost.Child = editor;
        }
    }

    /// <summary>
    /// The parameter whose value is edited: the value controls that list its values (check box, fixed list,
    /// multiple choice) read them here.
    /// </summary>
    public virtual void SetParameterForAdditionalData(ParameterBase parameter)
    {
        _parameter = parameter;
        CurrentParameterName = parameter?.Name ?? string.Empty;
    }

    protected ParameterBase GetParameter()
    {
        return _parameter;
    }

    public void SetLabel(string text)
    {
        _label.Text = text;
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(text), _label);
    }

    public void SetNote(string note)
    {
        _note.SetNote(note);
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(note), _note);
    }

    /// <summary>
    /// Shows the error a run found in the value (NameValueSetting.GetMissingReplacementOption: App.Controls.MainWindow
    /// sets it when a command cannot fill the value, or the value does not evaluate) under the editor.
    /// </summary>
    public void SetMissingReplacementType(string message)
    {
        _error.Text = message;
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(message), _error);
    }

    public void SetProjectPath(string projectFilePath)
    {
        ProjectFilePath = projectFilePath;
    }

    public void AddValueChanged(EventHandler handler)
    {
        ValueChanged += handler;
    }

    public void RemoveValueChanged(EventHandler handler)
    {
        ValueChanged -= handler;
    }

    /// <summary>
    /// Writes the value into the entry this editor stands for in its parent's entries (the NameValueSetting its Tag
    /// holds, in the list the run takes): ParameterListPanel.Validate calls it on each editor that passed its check.
    /// </summary>
    public void AppendControlToParent()
    {
        if (Tag is NameValueSetting entry)
        {
            entry.Value = Value;
        }
    }
}
