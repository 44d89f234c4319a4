/*
 * An editor for a single job parameter. A combo box picks one of the current project's writable
 * start-module parameters, and below it a value editor matched to that parameter's type edits the
 * value. Two inputs drive it: SetProject, which derives the writable parameter list, and the
 * JobParameter dependency property, which calls SetJobParameter. Either one refreshes the combo
 * box, and a real value editor appears only when both are present and the name matches a
 * parameter. Otherwise a disabled text editor stands in. Selection and value edits are written
 * straight into the job parameter object, while the paste button only raises JobParameterChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.Launcher.Jobs;
using Morph.Launcher.Properties;
using Morph.Parameters;
using Morph.Scheduler;
using Morph.Wpf.Common.Utils;

namespace App
{
    internal sealed class JobParameterEditor : UserControl
    {
        /// <summary>
        /// Binds two-way by default, and each new value is forwarded through
        /// OnJobParameterPropertyChanged to SetJobParameter.
        /// </summary>
        public static readonly DependencyProperty JobParameterProperty =
            DependencyProperty.Register("JobParameter", typeof (JobParameter), typeof (JobParameterEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnJobParameterPropertyChanged));

        private readonly Grid grid;
        private readonly ParameterComboBox parameterComboBox;
        private readonly Border border;
        private readonly Border parameterValueBorder;
        /// <summary>
        /// Rebuilt by every UpdateParameterValueControl call and not null after the constructor has
        /// run.
        /// </summary>
        private ParameterEditor parameterValueControl;
        private Project project;
        /// <summary>
        /// Null whenever no project is set, which keeps the combo box cleared.
        /// </summary>
        private ParameterCollection startModuleWriteOnlyParameters;
        /// <summary>
        /// Kept in step with the dependency property by its callback; a direct SetJobParameter call
        /// changes only this field.
        /// </summary>
        private JobParameter jobParameter;
        public event ObjectEventHandler<JobParameter> JobParameterChanged;

        public JobParameterEditor()
        {
            grid = new Grid();
            // Three columns (label, combo box, paste button) over two rows (selection, then value
            // editor).
            WpfUtil.AddGridColumns(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto);
            WpfUtil.AddToGrid(ControlFactory.TextBlock(Localize(Strings.Parameter), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false), grid, 0, 0, 1, 1);
            parameterComboBox = new ParameterComboBox()
                                                    {
                                                        Margin = new Thickness(5),
                                                        Width = 200,
                                                        Height = 24,
                                                        HorizontalAlignment = HorizontalAlignment.Left
                                                    };
            parameterComboBox.SelectionChanged += OnSelectionChanged;
            WpfUtil.AddToGrid(parameterComboBox, grid, 1, 0, 1, 1);
            var pasteButton = ControlFactory.ImageButton(
                Icons.Paste_16,
                Localize(Strings.ValueTextBox_ButtonPasteTooltip),
                24,
                24,
                16,
                16,
                new Thickness(5),
                null,
                null,
                true,
                HorizontalAlignment.Left,
                VerticalAlignment.Top,
                null, 
                null,
                OnPasteClick);
            pasteButton.ImageMargin = 0;
            WpfUtil.AddToGrid(pasteButton, grid, 2, 0, 1, 1);
            // The value area spans all three columns of row 1 and has only a top border line.
            parameterValueBorder = ControlFactory.Border(null, ResourceText.Get(1453154227), ResourceText.Get(1453153367), new Thickness(0, 1, 0, 0));
            WpfUtil.AddToGrid(parameterValueBorder, grid, 0, 1, 3, 1);
            // The outer border starts with no bottom side; SetBottomBorderVisible toggles it.
            border = ControlFactory.Border(grid, ResourceText.Get(1453159260), ResourceText.Get(1453153367), new Thickness(1, 1, 1, 0), new Thickness(0, 0, 5, 0));
            Content = border;
            // With no project or job parameter yet, this shows the disabled placeholder.
            UpdateParameterValueControl();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection leaves the job parameter unchanged.
            if (parameterComboBox.SelectedItem != null)
            {
                // Order matters here. The name is written first, so the rebuilt editor belongs to
                // the newly chosen parameter. The editor is loaded from the old value, and its
                // value is then copied back as the new editor reads it.
                jobParameter.Name = parameterComboBox.SelectedItem.Name;
                UpdateParameterValueControl();
                jobParameter.Value = parameterValueControl.Value;
            }
        }

        private void OnParameterValueChanged(object sender, EventArgs e)
        {
            if (jobParameter != null)
            {
                jobParameter.Value = parameterValueControl.Value;
            }
        }

        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            RaiseJobParameterChanged(jobParameter);
        }

        private void UpdateParameterValueControl()
        {
            if (parameterValueControl != null)
            {
                // The old editor is unsubscribed before it is dropped, so it can no longer write
                // into jobParameter.
                parameterValueControl.ValueChanged -= OnParameterValueChanged;
                parameterValueBorder.Child = null;
                parameterValueControl = null;
            }
            // A real editor needs a project, a job parameter and a non-empty name.
            if (project != null && jobParameter != null && !String.IsNullOrEmpty(jobParameter.Name))
            {
                // A name that is not among the writable parameters falls through to the
                // placeholder below.
                var parameter = startModuleWriteOnlyParameters.FindByName(jobParameter.Name);
                if (parameter != null)
                {
                    parameterValueControl = CreateValueControl(parameter);
                    parameterValueControl.SetParameterForAdditionalData(parameter);
                    parameterValueControl.SetParameterName(parameter.DisplayName);
                    parameterValueControl.SetProjectPath(project.FilePath);
                    parameterValueControl.Margin = new Thickness(10);
                    parameterValueControl.SetParameterNote(parameter.Note);
                    // The value is set before ValueChanged is subscribed, so this initial
                    // assignment is not written back through OnParameterValueChanged.
                    parameterValueControl.Value = jobParameter.Value;
                    parameterValueControl.ValueChanged += OnParameterValueChanged;
                    parameterValueBorder.Child = parameterValueControl;
                }
            }
            if (parameterValueControl == null)
            {
                // The placeholder is disabled and never subscribed, so it cannot change
                // jobParameter. Its margin is 5, against 10 for real editors.
                parameterValueControl = new TextValueControl { IsEnabled = false, Margin = new Thickness(5) };
                if (jobParameter != null)
                {
                    parameterValueControl.SetParameterName(jobParameter.Name);
                }
                parameterValueBorder.Child = parameterValueControl;
            } 
        }

        public void SetBottomBorderVisible(bool visibility)
        {
            // Only the bottom side changes; the other three sides stay at 1.
            border.BorderThickness = new Thickness(1, 1, 1, visibility ? 1 : 0);
        }

        /// <summary>
        /// Stops at the first failure, so the value editor is validated only after the combo box
        /// passes. onFailed is handed to each check.
        /// </summary>
        public bool ValidateInput(Action onFailed)
        {
            if (!parameterComboBox.ValidateRequired(Strings.Parameter, onFailed))
            {
                return false;
            }
            if (parameterValueControl != null && !parameterValueControl.Validate(onFailed))
            {
                return false;
            }
            return true;
        }

        public Project GetProject()
        {
            return project;
        }

        public void SetProject(Project project)
        {
            this.project = project;
            // A null project gives a null list, which makes UpdateParameterComboBox clear the
            // combo box.
            startModuleWriteOnlyParameters = project?.StartModule.Parameters.OnlyWriteable();
            UpdateParameterComboBox();
        }

        private static void OnJobParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((JobParameterEditor)d).SetJobParameter((JobParameter)e.NewValue);
        }

        public JobParameter JobParameter
        {
            get { return (JobParameter)GetValue(JobParameterProperty); }
            set { SetValue(JobParameterProperty, value); }
        }

        /// <summary>
        /// Refreshes only the combo box and does not call UpdateParameterValueControl itself.
        /// </summary>
        public void SetJobParameter(JobParameter jobParameter)
        {
            this.jobParameter = jobParameter;
            UpdateParameterComboBox();
        }

        private void UpdateParameterComboBox()
        {
            // The combo box is filled only when both a job parameter and the writable list exist,
            // and it is cleared otherwise.
            if (jobParameter != null && startModuleWriteOnlyParameters != null)
            {
                parameterComboBox.Initialize(startModuleWriteOnlyParameters, jobParameter.Name);
            }
            else
            {
                parameterComboBox.Clear(false);
            }
        }

        protected void RaiseJobParameterChanged(JobParameter parameter)
        {
            JobParameterChanged?.Invoke(this, new ObjectEventArgs<JobParameter>(parameter));
        }

        /// <summary>
        /// The type tests run in order and the first match wins, so a type derived from one of
        /// these classes gets that class's editor. For example, a FilePathParameter gets a
        /// FilePathValueControl, and any unlisted type falls back to a text editor.
        /// </summary>
        public static ParameterEditor CreateValueControl(ParameterBase parameter)
        {
            if (parameter is TextParameter)
            {
                return new TextValueControl();
            }
            if (parameter is FilePathParameter)
            {
                return new FilePathValueControl();
            }
            if (parameter is FolderPathParameter)
            {
                return new FolderPathValueControl();
            }
            if (parameter is DateParameter)
            {
                return new DateValueControl();
            }
            if (parameter is CheckBoxParameter)
            {
                return new CheckBoxValueControl();
            }
            if (parameter is FixedListParameter)
            {
                return new FixedListParameterValueControl();
            }
            if (parameter is MultipleChoiceParameter)
            {
                return new MultipleChoiceParameterValueControl();
            }
            return new TextValueControl();
        }

        private string Localize(string toLocalize)
        {
            return Localizer.Localize(this, toLocalize);
        }
    }
}
