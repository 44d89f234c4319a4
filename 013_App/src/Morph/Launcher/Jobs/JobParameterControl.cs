/*
 * A WPF control that edits one job parameter as a name and value pair, with a name combo box, an
 * "=" label, a value editor picked by parameter type, and a note row underneath. Setting
 * JobParameter, through the dependency property callback, or setting Project fills the combo with
 * names from the project's default module. Choosing a name writes it back to the job parameter,
 * rebuilds the value editor and refreshes the note. Edits in the value editor are written back to
 * the job parameter's Value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.Parameters;
using Morph.Scheduler;

namespace Morph.Launcher.Jobs
{
    internal class JobParameterControl : UserControl
    {
        /// <summary>
        /// The JobParameterControl.JobParameter dependency property.
        /// </summary>
        public static readonly DependencyProperty JobParameterProperty = DependencyProperty.Register(
            nameof(JobParameter), 
            typeof(JobParameter), 
            typeof(JobParameterControl), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, JobParameterChangedCallback));

        /// <summary>
        /// Three columns (name, a 20-pixel "=" column, value) and two rows; row 1 holds the note
        /// across all columns.
        /// </summary>
        private Grid _grid;
        private MissableComboBox _cboName;
        private NoteViewControl _ctlNote;
        private ParameterValueControlBase _ctlValue;

        /// <summary>
        /// Shared state read by LoadValueControl and ShowNote; either field may be null, and both
        /// methods check for that.
        /// </summary>
        private Project _project;
        private JobParameter _jobParameter;

        public JobParameterControl()
        {
            _grid = new Grid();

            WpfUtil.AddGridColumns(_grid,
                new GridLength(1, GridUnitType.Star), new GridLength(20), new GridLength(1, GridUnitType.Star));
            WpfUtil.AddGridRows(_grid, GridLength.Auto, GridLength.Auto);
            
            _cboName = new MissableComboBox {Margin = new Thickness(0, 0, 3, 0), Height = 24};
            _cboName.SelectionChanged += cboName_SelectionChanged;

            WpfUtil.AddToGrid(_cboName, _grid, 0, 0);
            WpfUtil.AddToGrid(Util.ControlFactories.CreateTextBlock("="), _grid, 1, 0);

            // Starts collapsed; ShowNote makes it visible only when the chosen parameter has a
            // non-empty note.
            _ctlNote = new NoteViewControl() { Margin = new Thickness(0, 3, 0, 5), Visibility = Visibility.Collapsed };
            WpfUtil.AddToGrid(_ctlNote, _grid, 0, 1, 3);

            // Neither a project nor a job parameter is set yet, so this call adds a disabled text
            // editor as a placeholder.
            LoadValueControl();

            this.Content = _grid;
        }

        /// <summary>
        /// With no project, only the current name is offered, so the combo can still show it.
        /// Otherwise the list is every default-module parameter name except calculated ones.
        /// </summary>
        private IEnumerable<string> GetProjectKnownParameterNames(Project proj, string knownParameterName)
        {
            if (proj == null)
            {
                return new List<string> { knownParameterName };
            }

            return proj.DefaultModule.Parameters.ExceptCalculated().Names;
        }

        #region events .. cbo

        private void cboName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_jobParameter != null)
            {
                // Written before LoadValueControl, which looks up the parameter by
                // _jobParameter.Name.
                _jobParameter.Name = _cboName.SelectedValue;
            }

            LoadValueControl();

            ShowNote();
        }

        #endregion

        #region event .. valueControl

        private void ctlValue_ValueChanged(object sender, EventArgs e)
        {
            if (_jobParameter != null)
            {
                _jobParameter.Value = _ctlValue.Value;
            }
        }

        #endregion

        private void LoadValueControl()
        {
            if (_ctlValue != null)
            {
                // Unsubscribed before removal so the discarded editor can no longer write into the
                // job parameter.
                _ctlValue.ValueChanged -= ctlValue_ValueChanged;

                _grid.Children.Remove(_ctlValue);
            }

            // Three outcomes: a typed, subscribed editor when the name matches a project
            // parameter; otherwise a disabled text editor that is never subscribed, so its value
            // is never written back.
            if (_project != null && _jobParameter != null && !string.IsNullOrEmpty(_jobParameter.Name))
            {
                var parameter = _project.DefaultModule.Parameters.FindByName(_jobParameter.Name);

                if (parameter != null)
                {
                    _ctlValue = CreateForParameter(parameter);
                    // The stored value is loaded before ValueChanged is subscribed, so a change
                    // event raised during loading is not handled.
                    _ctlValue.Value = _jobParameter.Value;
                    _ctlValue.ProjectFilePath = _project.FilePath;
                    _ctlValue.Margin = new Thickness(3, 0, 0, 0);

                    _ctlValue.ValueChanged += ctlValue_ValueChanged;

                    WpfUtil.AddToGrid(_ctlValue, _grid, 2, 0);
                }
                else
                {
                    _ctlValue = new TextParameterValueControl {IsEnabled = false, Margin = new Thickness(3, 0, 0, 0)};
                    WpfUtil.AddToGrid(_ctlValue, _grid, 2, 0);
                }
            }
            else
            {
                _ctlValue = new TextParameterValueControl {IsEnabled = false, Margin = new Thickness(3, 0, 0, 0)};
                WpfUtil.AddToGrid(_ctlValue, _grid, 2, 0);
            }
        }

        private void ShowNote()
        {
            // Cleared first so that a name not found in the project leaves no stale note from an
            // earlier selection.
            _ctlNote.Note = string.Empty;

            if (_project != null && _jobParameter != null && !string.IsNullOrEmpty(_jobParameter.Name))
            {
                var parameter = _project.DefaultModule.Parameters.FindByName(_jobParameter.Name);

                if (parameter != null)
                {
                    _ctlNote.Note = parameter.Note;
                }
            }
            else
            {
                _ctlNote.Note = string.Empty;
            }

            WpfUtil.SetVisibility(!string.IsNullOrEmpty(_ctlNote.Note), _ctlNote);
        }

        #region Project

        public Project Project
        {
            get { return _project; }
            set
            {
                // Only refills the combo; the value editor and note are rebuilt in
                // cboName_SelectionChanged, not here.
                _project = value;

                if (_jobParameter != null)
                {
                    _cboName.Initialize(GetProjectKnownParameterNames(_project, _jobParameter.Name), _jobParameter.Name);
                }
            }
        }

        #endregion

        #region JobParameter

        /// <summary>
        /// Both bindings and direct assignment to JobParameter reach SetJobParameter through this
        /// callback.
        /// </summary>
        private static void JobParameterChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((JobParameterControl)obj).SetJobParameter((JobParameter)args.NewValue);
        }

        public JobParameter JobParameter
        {
            get { return (JobParameter)GetValue(JobParameterProperty); }
            set { SetValue(JobParameterProperty, value); }
        }

        /// <summary>
        /// Public, so calling it directly replaces the edited object without changing the
        /// dependency property's value.
        /// </summary>
        public void SetJobParameter(JobParameter value)
        {
            _jobParameter = value;

            if (_jobParameter != null)
            {
                _cboName.Initialize(GetProjectKnownParameterNames(_project, _jobParameter.Name), _jobParameter.Name);
            }
        }

        #endregion

        #region create parameter value control

        /// <summary>
        /// Picks an editor by the parameter's runtime type, checked in the order shown. Any other
        /// type, and also null, gets a plain text editor.
        /// </summary>
        public static ParameterValueControlBase CreateForParameter(ParameterBase parameter)
        {
            if (parameter is TextParameter)
            {
                return new TextParameterValueControl();
            }

            if (parameter is FilePathParameter)
            {
                return new FilePathParameterValueControl();
            }

            if (parameter is FolderPathParameter)
            {
                return new FolderPathParameterValueControl();
            }

            if (parameter is DateParameter)
            {
                return new DateParameterValueControl();
            }

            return new TextParameterValueControl();
        }

        #endregion
    }
}
