/*
 * Edits the project's parameters on a cloned working set and applies them only when asked. Refresh
 * clones the project's parameters, splits them into normal and calculated lists, and hands each
 * generated editor the project or the working set once its containers exist. Editor and list
 * changes check again whether the working set differs from the project, which enables or disables
 * the reset and apply buttons together. TryApplyChanges validates the editors and test-evaluates
 * the new set on a copy of the project. It then stores the set, invalidates dependent
 * transformations, records one undo command and clones again through Refresh.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.Engine;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Views
{
    sealed partial class ParametersView : UserControl
    {
        #region Private Fields
        /// <summary>
        /// Working copy cloned from the project in Refresh, or null when the project has none.
        /// Editors and calculated boxes are wired to this copy, not to the project's set.
        /// </summary>
        ParameterCollection parameters;
        #endregion Private Fields

        #region Constructors
        public ParametersView()
        {
            this.InitializeComponent();

            this.Loaded += (sender, e) =>
            {
                if (!WpfUtil.IsDesignMode())
                {
                    Refresh();
                }
            };

            this.SizeChanged += UserControl_SizeChanged;
            
            // Editors only exist after the generator has built the containers, so their setup
            // waits for the ContainersGenerated status.
            parameterItems.ItemContainerGenerator.StatusChanged += ParameterItems_StatusChanged;
            calculatedItems.ItemContainerGenerator.StatusChanged += CalculatedItems_StatusChanged;
            showCalculatedCheckBox.IsChecked = AppServices.GetDefault().ShowCalculatedParameters;

            // A save in the parameters dialog or the edit dialog runs Refresh again, discarding
            // unapplied edits in this view.
            ParametersDialog.AddParametersChanged(ParametersChanged);
            ParameterEditDialog.AddSavedHandler(ParametersChanged);
        }

 
        #endregion Constructors

        #region Private Methods


        void ParameterItems_StatusChanged(object sender, EventArgs e)
        {
            if (parameterItems.ItemContainerGenerator.Status ==
                GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in parameterItems.Items)
                {
                    // Finds the element named ParameterEditor inside each item's container and
                    // gives it the current project.
                    var paramEditor = WpfUtil.FindItemControl<ParameterEditor>(parameterItems, item, "ParameterEditor", true);
                    paramEditor.SetProject(AppServices.GetDefault());
                }
            }
        }

        void CalculatedItems_StatusChanged(object sender, EventArgs e)
        {
            if (calculatedItems.ItemContainerGenerator.Status ==
                GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in calculatedItems.Items)
                {
                    var calcParamEditor = WpfUtil.FindItemControl<ParameterTextBox>(calculatedItems, item, "CalculatedParameterEditor", true);
                    // Calculated boxes get the working copy, so they read the edited values rather
                    // than the project's.
                    calcParamEditor.SetParameters(parameters);
                }
            }
        }

        void ParametersChanged(object sender, EventArgs e)
        {
            Refresh();
        }


        void ResizeClippingContainer()
        {
            // ScrollViewer has problems with resizing when placed on the form. Instead...
            // In the following method we use a ScrollViewer that has its Content set to a clipping UI container that is not clipped
            // but is resized to fit the maximum available height. Therefore the embedded scrollviewer is resized according to the 
            // constraints set, within and the mentioned container.

            if (this.ActualHeight > 0)
            {
                FrameworkElement li = (FrameworkElement)parameterScroller.Content;
                // Forces layout so that DesiredSize reflects the current item lists before it is
                // read.
                li.UpdateLayout();

                // For example, with ActualHeight 400, a header of 30 and a button panel of 40, the
                // available height is 330. Content desiring 500 becomes 502 and is cut to 330,
                // while content desiring 200 gets 202.
                var availableHeight = this.ActualHeight - WpfUtil.ActualHeightWithMargins(headerButton) - WpfUtil.ActualHeightWithMargins(buttonPanel);
                var valueHeight = li.DesiredSize.Height + 2;  // Margin too ...

                // A view shorter than header plus buttons would give a negative height, which WPF
                // rejects for Height, so it is clamped to 0.
                if (availableHeight < 0)
                {
                    availableHeight = 0;
                }

                if (valueHeight > availableHeight)
                {
                    valueHeight = availableHeight;
                }
                parameterScroller.Height = valueHeight;
            }
        }

        void CreateVisualUIStateForSet()
        {
            // Clearing both sources first leaves the lists empty when there are no parameters.
            parameterItems.ItemsSource = null;
            calculatedItems.ItemsSource = null;

            if (parameters != null)
            {
                parameterItems.ItemsSource = parameters.ExceptCalculated();
                calculatedItems.ItemsSource = parameters.OnlyCalculated();

                // The check box is shown only when some parameter is calculated; with no
                // parameters, its visibility is left as it was.
                WpfUtil.SetVisibility(parameters.HasCalculated(), showCalculatedCheckBox);
                EnableOrDisableUIFromParameterSet();
            }
        }

        public void Refresh()
        {
            bool any = AppServices.GetDefault().Parameters.Any();

            if (any)
            {              
                // Work on a copy of the parameters in the job:
                parameters = AppServices.GetDefault().Parameters.Clone(); 
            }
            else
            {          
                parameters = null;
            }

            CreateVisualUIStateForSet();
            // Scroller and buttons show only when there are parameters, and the placeholder text
            // only when there are none. Resizing comes last so it measures the new lists.
            WpfUtil.SetVisibility(any, parameterScroller, buttonPanel);
            WpfUtil.SetVisibility(!any, noParametersText);

            ResizeClippingContainer();
        }

        /// <summary>
        /// Despite the name, this only reports whether the working copy differs from the project;
        /// AllEditorsValid checks editor validity separately.
        /// </summary>
        public bool HasValidChanges()
        {
            var m = BuildDifferencesMessage();
            return m.HasChanges();
        }

        bool AllEditorsValid()
        {
            if (parameterItems.ItemsSource != null)
            {
                // Stops at the first editor whose IsValid is false; an empty or unset list counts
                // as valid.
                foreach (Parameter p in parameterItems.ItemsSource)
                {
                    var editor = GetEditorFromParameter(p);
                    if (!editor.IsValid())
                    {
                        return false;
                    }
                }
            }

            return true;

        }
   
        PropertyChangeList BuildDifferencesMessage()
        {
            PropertyChangeList m = new PropertyChangeList(AppServices.GetDefault());

            if (parameters != null)
            {
                // Have any parameters been deleted, changed or shown/hidden?     
                if (!parameters.SequenceEqual(AppServices.GetDefault().Parameters,
                      new ParameterComparer(false)))
                { 
                    // All differences are recorded as one entry holding the old and the new set.
                    m.AddChange(@"Parameter changes", AppServices.GetDefault().Parameters, parameters);                  
                }  
            }

            return m;
        }

        void EnableOrDisableUIFromParameterSet()
        {
            SetButtonsEnabled(HasValidChanges());
        } 

        void SetButtonsEnabled(bool enabled)
        {
            resetButton.IsEnabled = enabled;
            applyButton.IsEnabled = enabled;
        }
 
        public bool TryApplyChanges()
        {
            if (!AllEditorsValid())
            {
                // Invalid editors block the apply before anything is logged or changed.
                return false;
            }

            try
            {
                var m = BuildDifferencesMessage();
                if (m.HasChanges())
                {   
                    ErrorReporter.LogChanges(m);

                    // Evaluate the new parameters on a copy of the current project:
                    Project currentProject = AppServices.GetDefault().Copy();
                    currentProject.Parameters = parameters;

                    // Evaluating on a copy means an exception here reaches the catch before the
                    // project's parameters are replaced, leaving the project unchanged.
                    Morph.Engine.Parameters.Evaluate(EvaluationContext.GlobalExpressionContext(currentProject));

                    // Invalidate the transformations that depend on the changed parameters:
                    var list = ClipboardHelper.SetDifference(AppServices.GetDefault().Parameters, parameters);
                    // The set difference has to be taken before this assignment, because
                    // afterwards the old set is no longer reachable through the project.
                    AppServices.GetDefault().Parameters = parameters;
                    // Invalidates transformations by the name of each parameter in the difference.
                    list.ForEach(param => ModelServices.InvalidateParameterDependentTransformations(AppServices.GetDefault(), param.Name));
                    
                    AppServices.GetWorkspace().RefreshAll();

                    // Single command for all parameter changes:
                    var command = new ChartUndoCommand(AppServices.GetWorkspace(), m, null);
                    AppServices.GetWorkspace().ExecuteCommand(command);

                    // Clones again from the updated project, so further edits do not alter the set
                    // just applied.
                    Refresh();

                    AppServices.GetWorkspace().InvalidateNavigation();

                    // Redraw all grid controls:
                    AppServices.GetWorkspace().RedrawAll();

                    // Finally run the job if auto-run is on:
                    if (AppServices.GetDefault().AutoRun) AutoRunService.RunJob();

                }               
                // Also returns true when there was nothing to apply.
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported and signalled by false; steps completed before the failure
                // stay in effect.
                AppServices.HandleError(ex, null);
                return false;
            }
        }   

        public void RefreshOnRequest(bool refresh)
        {
            if (refresh)
            {
                Refresh();
            }
        }

        ParameterEditor GetEditorFromParameter(Parameter p)
        {
            return WpfUtil.FindItemControl<ParameterEditor>(parameterItems, p, "ParameterEditor", true);
        }
        #endregion Private Methods

        #region Event Handlers

  
        void applyButton_Click(object sender, RoutedEventArgs e)
        {
            TryApplyChanges();
        }

        void resetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset discards unapplied edits by cloning the project's parameters again.
            RefreshOnRequest(true);
        }

        void headerButton_Click(object sender, RoutedEventArgs e)
        {
            AppServices.GetMainWindow().ShowParametersDialog();
        }

        private void showCalculatedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(showCalculatedCheckBox.IsChecked.Value, calculatedItems);

            // The project setting is written, and the workspace refreshed, only when the box's
            // state differs from the stored value.
            if (AppServices.GetDefault().ShowCalculatedParameters != showCalculatedCheckBox.IsChecked.Value)
            {
                AppServices.GetDefault().ShowCalculatedParameters = showCalculatedCheckBox.IsChecked.Value;
                AppServices.GetWorkspace().RefreshAll();
            }

            // Showing or hiding the calculated list changes the content height, so the scroller is
            // resized.
            ResizeClippingContainer();
        }

        private void ParameterEditor_Changed(object sender, EventArgs e)
        {
            try
            {
                EnableOrDisableUIFromParameterSet();
            }
            catch (Exception ex)
            {
                AppServices.HandleError(ex, null);
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TryApplyChanges();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeClippingContainer();
        }

        private void ParameterList_Changed(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the lists from the same working copy, keeping edits, then checks the
                // buttons again even when the copy is null.
                CreateVisualUIStateForSet();
                EnableOrDisableUIFromParameterSet();
            }
            catch (Exception ex)
            {
                AppServices.HandleError(ex, null);
            }
        }

        #endregion Event Handlers
    }
}
