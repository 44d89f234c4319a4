/*
 * A StackPanel that shows one parameter editor for each job parameter, finding each one by name
 * among the parameters of the project's start module. SetProject only stores the project, so it
 * must be called before SetParameters, which does the rebuild. Each editor keeps its JobParameter
 * in Tag, and OnEditorValueChanged writes editor values back into that object, so the collection
 * passed in is edited in place.
 */
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App;
internal sealed class ParameterPanel : StackPanel
{
    /// <summary>
    /// Rebuilds from scratch: every child is removed first, and a null project or a null or empty
    /// collection leaves the panel empty.
    /// </summary>
    private void RebuildEditors()
    {
        foreach (ParameterEditor existing in Children.OfType<ParameterEditor>())
        {
            existing.jb(new EventHandler(OnEditorValueChanged));
        }

        Children.Clear();
        if (CollectionUtil.IsListNullOrEmpty(parameters) || project == null)
        {
            return;
        }

        foreach (JobParameter jobParameter in parameters)
        {
            // A job parameter whose name no longer resolves gets a warning row instead of an
            // editor, so the panel still has one row per job parameter, in the same order.
            ParameterBase
                parameter = project.StartModule.Parameters.FindByName(jobParameter.Name);
            if (parameter != null)
            {
                ParameterEditor
                    editor =
                        JobParameterEditor.CreateValueControl(
                            parameter);
                editor.__nd8ad7d7599bf428bac179105(parameter.DisplayName);
                editor.SetParameterForAdditionalData(parameter);
                // Tag links the editor back to its JobParameter for OnEditorValueChanged.
                editor.Tag = jobParameter;
                editor.__n0cf6a41bf7bbd3447db4e815(project.FilePath);
                editor.Margin = new Thickness(0, 5, 0, 5);
                editor.ja(parameter.Note);
                editor.Value = jobParameter.Value;
                editor.ja(new EventHandler(OnEditorValueChanged));
                // A stored error message is passed to the new editor only when it is non-empty.
                if (!string.IsNullOrEmpty(jobParameter.ErrorMessage))
                {
                    editor.jb(jobParameter.ErrorMessage);
                }

                Children.Add(editor);
            }
            else
            {
                // Show that this parameter does not exists anymore

                StackPanel
                    missingPanel = ControlFactory.abx(Orientation.Horizontal, null, null,
                        HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
                Image
                    warningImage = ControlFactory.abx(
                    ImageLoader.aot(ResourceText.aqa(1453150599)),
                    16, 16, new Thickness(0, 5, 0, 5),
                    HorizontalAlignment.Left, VerticalAlignment.Center);
                missingPanel.Children.Add(warningImage);
                TextBlock
                    nameText = ControlFactory.abx(
                    ContractsUtil.FormatAsMissing(jobParameter.Name, true),
                    new Thickness(5, 0, 5, 0),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center);
                missingPanel.Children.Add(nameText);
                Children.Add(missingPanel);
            }
        }
    }

    private Project project;
    public void SetProject(Project value)
    {
        project = value;
    }

    /// <summary>
    /// Stops at the first editor whose Validate returns false; warning rows for missing parameters
    /// are not editors and are skipped.
    /// </summary>
    public bool ValidateAll()
    {
        foreach (ParameterEditor editor in Children.OfType<ParameterEditor>())
        {
            if (editor.Validate(null) == false)
            {
                return false;
            }

            editor.ja();
        }

        return true;
    }

    /// <summary>
    /// An editor whose Tag is not a JobParameter is ignored.
    /// </summary>
    private void OnEditorValueChanged(object sender, EventArgs e)
    {
        ParameterEditor editor = (ParameterEditor)sender;
        JobParameter
            jobParameter = editor.Tag as JobParameter;
        if (jobParameter != null)
        {
            jobParameter.Value = editor.Value;
        }
    }

    private JobParameterCollection parameters;
    public JobParameterCollection GetParameters()
    {
        return parameters;
    }

    public void SetParameters(JobParameterCollection value)
    {
        parameters = value;
        RebuildEditors();
    }
}
