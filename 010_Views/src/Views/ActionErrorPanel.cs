/*
 * Shows a list of errors inside a scrolling, bordered panel and passes each error item's requests
 * on through this panel's own events. ShowErrors rebuilds the list with one ErrorItemControl per
 * error. ShowActionErrors does the same for the errors an action reports. Each item is built with
 * the current Status, project and project path, so set these before showing errors. Item events
 * are relayed as follows: edit requests go to ItemEditRequest, name changes to ResourceFixRequest,
 * selections to ItemSelected and fix requests to FixRequested.
 */
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed class ActionErrorPanel : UserControl
    {
        #region Public fields and properties

        private Morph.CSContracts.Project project;

        public Morph.CSContracts.Project GetProject()
        {
            return this.project;
        }

        public void SetProject(Morph.CSContracts.Project project)
        {
            this.project = project;
        }

        private string projectFolder = string.Empty;

        public string GetProjectPath()
        {
            return projectFolder;
        }

        public void SetProjectPath(string projectFolder)
        {
            this.projectFolder = projectFolder;
        }


        private Border border;
        private StackPanel Errors_Panel = new StackPanel();

        #endregion

        #region Constructor

        public ActionErrorPanel()
        {
            AutoScrollViewer scrollViewer = ControlFactory.CreateScrollViewerContent(
                Errors_Panel,
                false,
                ScrollBarVisibility.Disabled,
                ScrollBarVisibility.Auto);

            border = ControlFactory.CreateBorder(scrollViewer,
                Colors.Color.BorderError, Colors.Color.BorderBgError);

            // The border is kept in a field so that the Status setter can change its thickness
            // later.
            this.Content = border;
        }

        #endregion

        #region Public methods

        public void ShowActionErrors(ActionBase transformation)
        {
            //Populate error panel, if applicable
            Error[] errors = transformation.GetErrors();
            ShowErrors(errors);
        }

        public void ShowErrors(IEnumerable<Error> currentActionErrors)
        {
            //Populate error panel
            this.Errors_Panel.Children.Clear();

            // Old items are removed first, so a null or empty sequence leaves the panel empty.
            if (CollectionUtil.IsEnumerableNullOrEmpty<Error>(currentActionErrors))
            {
                return;
            }

            foreach (Error e in currentActionErrors)
            {
                // Only the first error gets a top margin of 5. Later items get 0 and are spaced by
                // the 5 bottom margin of the item above them.
                double topMargin = e != currentActionErrors.First() ? 0 : 5;
                ErrorItemControl w_e = new ErrorItemControl(e,
                    this.status, this.GetProject(), this.GetProjectPath());
                w_e.Margin = new Thickness(5, topMargin, 5, 5);
                ErrorItemControl stepItemError = w_e;

                // Each item's events are forwarded through this panel's events, so callers
                // subscribe once to the panel rather than to every item.
                stepItemError.AddActionRequestedHandler(new ObjectEventHandler<ActionBase>(StepItemError_ItemEditRequest));
                stepItemError.AddNameChangedHandler((sender, args) => { this.OnNameChanged(args); });
                stepItemError.AddItemSelectedHandler(
                    (sender, args) => { this.OnItemSelected(args); });
                stepItemError.AddFixRequestedHandler(
                    (sender, args) => { this.OnFixRequested(args); });

                this.Errors_Panel.Children.Add(stepItemError);
            }
        }

        public ErrorStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
                // The border is 1 thick only while the status equals the default ErrorStatus
                // value. Any other status hides the border.
                border.BorderThickness = new Thickness(
                    this.status != default(ErrorStatus) ? 0 : 1);
            }
        }
        /// <summary>
        /// Read when items are built in ShowErrors. Items that already exist keep the value they
        /// were given.
        /// </summary>
        private ErrorStatus status;

        #endregion

        #region Event handlers

        public event ObjectEventHandler<ActionBase> ItemEditRequest;
        public event ObjectEventHandler<Tuple<string, string>> ResourceFixRequest;
        public event ColumnNameChangedHandler ItemSelected;
        public event ObjectEventHandler<Tuple<Error, Morph.CSContracts.Project>> FixRequested;

        /// <summary>
        /// Raises ItemEditRequest only when it has subscribers, and passes the item's arguments
        /// through unchanged.
        /// </summary>
        protected void OnActionRequested(ObjectEventArgs<ActionBase> e)
        {
            if (null != this.ItemEditRequest)
            {
                ItemEditRequest(this, e);
            }
        }

        /// <summary>
        /// An item's name change is published as ResourceFixRequest, with the same pair-of-strings
        /// argument.
        /// </summary>
        protected void OnNameChanged(ObjectEventArgs<Tuple<string, string>> e)
        {
            if (null != this.ResourceFixRequest)
            {
                this.ResourceFixRequest(this, e);
            }
        }

        protected void OnItemSelected(ValueChangedEventArgs e)
        {
            if (null != this.ItemSelected)
            {
                this.ItemSelected(this, e);
            }
        }

        protected void OnFixRequested(ObjectEventArgs<Tuple<Error, Morph.CSContracts.Project>> e)
        {
            if (null != this.FixRequested)
            {
                this.FixRequested(this, e);
            }
        }

        /// <summary>
        /// Relays an item's edit request through OnActionRequested, so the panel, not the item, is
        /// the sender.
        /// </summary>
        private void StepItemError_ItemEditRequest(object sender, ObjectEventArgs<ActionBase> e)
        {
            this.OnActionRequested(e);
        }

        #endregion
    }
}
