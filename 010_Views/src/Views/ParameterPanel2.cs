using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views;

/// <summary>
///     A container for a set of parameter editors.
/// </summary>
internal sealed class ParameterPanel2 : UserControl
{
    #region Constructors

    /// <summary>
    ///     A container for a set of parameter editors.
    /// </summary>
    public ParameterPanel2()
    {
        _PropertiesPanel = global::ControlFactory.CreateStackPanel(Orientation.Vertical, null, null,
            HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

        Content = global::ControlFactory.CreateContentScroller(_PropertiesPanel, false, null,
            ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
    }

    #endregion Constructors

    private void RefreshPropertiesPanel()
    {
        // Controls are rebuilt from scratch each time, so a reload never leaves editors from the
        // earlier entries behind.
        _PropertiesPanel.Children.Clear();
        if (CollectionUtil.IsEnumerableNullOrEmpty(GetEntries()))
        {
            return;
        }

        foreach (var parameter in GetEntries())
        {
            ParameterBase referenceParameter = null;

            // Each entry is matched by name against the reference parameters to choose its editor;
            // an entry with no match is shown as a single-line text parameter.
            if (!CollectionUtil.IsListNullOrEmpty(GetParameters()))
            {
                referenceParameter = GetParameters().FindByName(parameter.Key);
            }

            if (referenceParameter == null)
            {
                referenceParameter = new TextParameter(parameter.Key);
            }

            _PropertiesPanel.Children.Add(global::ControlFactory.CreateTextLabel(parameter.Key,
                new Thickness(0, 5, 0, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center,
                false, true, false, null));


            // Only a reference TextParameter marked MultiLine gets the taller 72-unit box; every
            // other kind, including unmatched entries, gets the 24-unit single-line box.
            if (referenceParameter is TextParameter referenceTextParameter && referenceTextParameter.MultiLine)
            {
                _PropertiesPanel.Children.Add(global::ControlFactory.CreateTextBox(parameter.Value, null, 72, null,
                    HorizontalAlignment.Stretch, VerticalAlignment.Stretch, true, null));
            }
            else
            {
                _PropertiesPanel.Children.Add(global::ControlFactory.CreateTextBox(parameter.Value, null, 24,
                    null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true));
            }
        }

        // File upload parameters come only from the reference collection, not from the entries, so
        // they are listed after all the text values whether or not an entry has the same name.
        if (GetParameters() != null)
        {
            foreach (var parameter in GetParameters().OfType<FileUploadsParameter>())
            {
                var editor = new FileUploadsEditor { IsReadOnly = true };
                // The editor itself is always read-only; the panel's read-only flag only sets
                // whether its files are enabled.
                editor.SetFilesEnabled(GetReadOnly());
                editor.SetHeaderBold(false);
                editor.Parameter = parameter;
                editor.Margin = new Thickness(0, 5, 0, 5);
                _PropertiesPanel.Children.Add(editor);
            }
        }
    }

    /// <summary>
    ///     The list of parameters to render.
    /// </summary>
    public KeyValuePair<string, string>[] GetEntries()
    {
        return _Parameters;
    }

    /// <inheritdoc cref="GetEntries()" />
    private void SetEntries(KeyValuePair<string, string>[] value)
    {
        _Parameters = value;
    }

    /// <summary>
    ///     Indicates whether there are parameters to render.
    /// </summary>
    public bool HasEntries()
    {
        return !CollectionUtil.IsListNullOrEmpty(GetEntries());
    }

    /// <summary>
    ///     A collection of reference parameters. The actual parameters are rendered using
    ///     the reference ones as the guide.
    /// </summary>
    public ParameterCollection GetParameters()
    {
        return _ReferenceParameters;
    }

    /// <inheritdoc cref="GetParameters()" />
    private void SetParameters(ParameterCollection value)
    {
        _ReferenceParameters = value;
    }

    /// <summary>
    ///     Loads the objects for display.
    /// </summary>
    public void Load(KeyValuePair<string, string>[] parameters, ParameterCollection referenceParameters,
        bool readOnly)
    {
        SetEntries(parameters);
        SetParameters(referenceParameters);
        SetReadOnly(readOnly);
        RefreshPropertiesPanel();
    }

    /// <summary>
    ///     Preloads the objects for display.
    /// </summary>
    public void LoadEntries(KeyValuePair<string, string>[] parameters)
    {
        // Only the entries are replaced; the reference parameters and the read-only flag from the
        // last Load stay in effect.
        SetEntries(parameters);
        RefreshPropertiesPanel();
    }

    /// <summary>
    ///     The flag passed on to the file upload editors.
    /// </summary>
    public bool GetReadOnly()
    {
        return _IsShowOnlyFileName;
    }

    /// <inheritdoc cref="GetReadOnly()" />
    public void SetReadOnly(bool value)
    {
        _IsShowOnlyFileName = value;
    }

    #region Instance_variables

    /// <summary>
    ///     Holds all the rendered parameter controls.
    /// </summary>
    private readonly StackPanel _PropertiesPanel;

    /// <summary>
    ///     A list of parameter names and values.
    /// </summary>
    private KeyValuePair<string, string>[] _Parameters;

    /// <summary>
    ///     A reference collection of parameters. This is so that we can determine if the parameter itself is a file
    ///     upload or text, and in case of text, if the text is multiline.
    /// </summary>
    private ParameterCollection _ReferenceParameters;

    /// <summary>
    ///     The flag passed on to the file upload editors.
    /// </summary>
    private bool _IsShowOnlyFileName;

    #endregion Instance_variables
}
