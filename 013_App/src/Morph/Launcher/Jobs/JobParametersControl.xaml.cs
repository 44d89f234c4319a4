/*
 * Edits a job's parameter list inside an items control, with one row control per parameter and an
 * Add button. The current project is held in `_project`. Whenever item containers finish
 * generating, each row is given that project. The Add button is enabled only while there are fewer
 * parameters than the project's default module has non-calculated parameters. Setting a different
 * project through SetProject clears the list. Validate checks for blank names and then for
 * duplicate names, and stops at the first failure.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Util;


namespace Morph.Launcher.Jobs
{
    /// <summary>
    /// Interaction logic for JobParametersControl.xaml
    /// </summary>
    internal partial class JobParametersControl : UserControl
    {
        /// <summary>
        /// Starts null, so the Add button stays disabled until SetProject supplies a project.
        /// </summary>
        private Project _project;


        #region Initialization
        public JobParametersControl()
        {
            InitializeComponent();
            // Rows are created asynchronously, so the project can only be pushed to them once the
            // generator reports that containers exist.
            ctlParameters.ItemContainerGenerator.StatusChanged += 
                ctlParameters_ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)ctlParameters.Items).CollectionChanged += ctlParameters_CollectionChanged;
        }
        #endregion


        #region Event Handlers
        private void ctlParameters_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ctlParameters.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                Refresh();
            }
        }

        private void ctlParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Set availability of controls if the number of parameters has changed
            if (HelperUtil.IsOneOf(e.Action,
                NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
            {
                // A Replace or Reset action does not change the count, so only Add and Remove can
                // move the Add button's limit.
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// The new parameter has an empty name, so Validate rejects it until the user types one.
        /// Adding it raises the collection change that rechecks the Add button.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Add a new job parameter
            JobParameters.Add(new JobParameter(string.Empty, string.Empty));
        }
        #endregion


        #region Methods
        /// <summary>
        /// Returns or sets job parameters.
        /// </summary>
        public JobParameterCollection JobParameters
        {
            get { return ((JobParameterCollection)ctlParameters.ItemsSource); }
            set
            {
                // Clearing the source first means that assigning the same collection again still
                // changes ItemsSource and rebuilds the rows.
                ctlParameters.ItemsSource = null;
                ctlParameters.ItemsSource = value;
                SetAvailabilityOfControls();
            }
        }

        private void Refresh()
        {
            // Pre-requisite: Items are generated

            if (ctlParameters.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i <= ctlParameters.Items.Count - 1; i++)
                {
                    JobParameter jp = (JobParameter)ctlParameters.Items[i];

                    // The row is found by index because the loop walks Items in display order. A
                    // row that has no container yet is skipped.
                    JobParameterControl ctl = WpfUtil.FindItemControl<JobParameterControl>(
                        ctlParameters, i, "ctlParameter", true);
                    if (ctl != null)
                    {
                        ctl.Project = _project;
                    }
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Remove the job parameter attached to ImageButton
            ImageButton btn = (ImageButton)sender;
            // The Tag of each remove button is expected to hold the JobParameter of its row.
            JobParameters.Remove((JobParameter)btn.Tag);
        }

        private void SetAvailabilityOfControls()
        {
            // For example, if the default module has 3 non-calculated parameters, Add is enabled
            // for 0, 1 or 2 parameters and disabled at 3.
            btnAdd.IsEnabled = (JobParameters != null) &&
                (_project != null) &&
                (JobParameters.Count < _project.DefaultModule.Parameters.ExceptCalculated().Count);
        }

        private Control GetFirstParameterControl(string name)
        {
            // This is called back by the duplicate-name check with a name taken from the list, so
            // First finds a match and returns the earliest parameter with that name.
            JobParameter jp = JobParameters.First(obj => (obj.Name == name));
            return WpfUtil.FindItemControl<JobParameterControl>(ctlParameters, jp, "ctlParameter", false);
        }

        public void SetProject(Project project)
        {
            // Reselecting the same project returns here, so the parameters already entered are
            // kept.
            if (_project == project)
            {
                return;
            }

            _project = project;
            if (JobParameters != null)
            {
                JobParameters.Clear();
            }
            // The explicit availability call below applies the new project's limit whatever events
            // the Clear raises.
            Refresh();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// The optional callback runs before focus moves and the error box appears, so the caller
        /// can act first.
        /// </summary>
        public bool Validate(Action beforeMessageCallback = null)
        {
            // Validate parameter names
            foreach (JobParameter jp in JobParameters)
            {
                if (string.IsNullOrWhiteSpace(jp.Name))
                {
                    if (beforeMessageCallback != null)
                    {
                        beforeMessageCallback();
                    }
                    // Focus goes to the first parameter with a blank name. The remaining
                    // parameters are not checked.
                    ControlsUtil.FocusItemControl(ctlParameters, jp, "ctlParameter");
                    MessageBoxHelper.ErrorMessageBox("Parameter name is not specified.");
                    return false;
                }
            }
            // Validate whether duplicate names exist
            if (!DesktopValidationUtil.ValidateDuplicateNames(JobParameters.Select(obj => obj.Name), 
                GetFirstParameterControl, "parameter names", "parameter name", beforeMessageCallback))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
