/*
 * Shows a job's parameters as editable rows (name, "=", value editor) and writes each edit
 * straight back into the matching JobParameter object. Setting JobParameters rebuilds the grid,
 * with value editors created from the project's default-module parameter of the same name.
 * SetProject only stores the project, so it must be called before JobParameters is assigned for
 * the rows to appear.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Scheduler;
using Morph.Util;

namespace Morph.Launcher.Jobs
{
	internal class RunParametersControl : UserControl
		{
        private Grid _grid;
        private Project _project;
        private JobParameterCollection _jobParameters;

        public RunParametersControl()
			{
            _grid = new Grid();

            WpfUtil.AddGridColumns(_grid,
                                    GridLength.Auto, new GridLength(20), new GridLength(1, GridUnitType.Star));
            // Column 2 takes the remaining width but stays at least 150 wide, so value editors are
            // not squeezed.
            _grid.ColumnDefinitions[2].MinWidth = 150;

			this.Content = _grid;
			}

		private void ShowJobParameters()
			{
			// Handlers are detached before the children are cleared so that discarded editors no
			// longer write into the old parameter objects.
			foreach (ParameterValueControlBase el in _grid.Children.OfType<ParameterValueControlBase>())
				{
				// remove the event handler
				el.ValueChanged -= ctlValue_ValueChanged;
				}
			_grid.RowDefinitions.Clear();
			_grid.Children.Clear();
			// A null or empty collection, or no project yet, leaves the grid empty.
			if (CollectionUtil.IsListNullOrEmpty(_jobParameters) || _project == null)
				{
				return;
				}

			foreach (JobParameter jobParameter in _jobParameters)
				{
				WpfUtil.AddGridRow(_grid);
                // label
                WpfUtil.AddToGrid(ControlFactories.CreateTextBlock(jobParameter.Name, new Thickness(0, 3, 3, 3),
                                                                   HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false),
                                                                _grid, 0, _grid.RowDefinitions.Count - 1, 1, 1);

                // = sign
                WpfUtil.AddToGrid(ControlFactories.CreateTextBlock("=", null, HorizontalAlignment.Center), 
                                                                _grid, 1, _grid.RowDefinitions.Count - 1, 1, 1);

				// value
				ParameterBase parameter = _project.DefaultModule.Parameters.FindByName(jobParameter.Name);
				// A job parameter with no matching module parameter still gets its label and "=",
				// but no value editor.
				if (parameter != null)
					{
					ParameterValueControlBase ctlValue = JobParameterControl.CreateForParameter(parameter);
					ctlValue.Value = jobParameter.Value;
					// The Tag is how ctlValue_ValueChanged finds which JobParameter to update.
					ctlValue.Tag = jobParameter;
					ctlValue.ProjectFilePath = _project.FilePath;
					ctlValue.Margin = new Thickness(3, 3, 0, 3);
					ctlValue.ValueChanged += ctlValue_ValueChanged;
					WpfUtil.AddToGrid(ctlValue, _grid, 2, _grid.RowDefinitions.Count - 1, 1, 1);

					// note
					if (!string.IsNullOrEmpty(parameter.Note))
						{
						NoteViewControl ctlNote = new NoteViewControl();
						ctlNote.Margin = new Thickness(0, 3, 0, 5);
						ctlNote.Note = parameter.Note;
						// A note takes its own row below the value and spans all three columns.
						WpfUtil.AddGridRow(_grid);
						WpfUtil.AddToGrid(ctlNote, _grid, 0, _grid.RowDefinitions.Count - 1, 3, 1);
						}
					}
				}
			}

		public void SetProject(Project project)
			{
			// Does not rebuild the grid; the next JobParameters assignment uses this project.
			_project = project;
			}

		private void ctlValue_ValueChanged(object sender, System.EventArgs e)
			{
			ParameterValueControlBase ctl = (ParameterValueControlBase)sender;
			JobParameter jp = ctl.Tag as JobParameter;
			if (jp != null)
				{
				jp.Value = ctl.Value;
				}
			}

		public JobParameterCollection JobParameters
			{
			get	{ return _jobParameters; }
			set
				{
				_jobParameters = value;
				ShowJobParameters();
				}
			}
		}
	}
