using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for ErrorListDialog.xaml
    /// </summary>
    internal sealed partial class ErrorListDialog : StyledWindow
    {
        private Error[] _errors;
        private Project _project;
        private string _location = string.Empty;

        /// <summary>
        /// Creates a new ErrorListDialog.
        /// </summary>
        public ErrorListDialog()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(Window_Loaded);
        }

        /// <summary>
        /// Gets the array of errors that this box is to display.
        /// </summary>
        /// <returns>The array of errors that this box is to display.</returns>
        public Error[] GetErrors()
        {
            return _errors;
        }

        /// <summary>
        /// Sets the errors that this box is to display.
        /// </summary>
        /// <param name="value">The array of errors that this box is to display.</param>
        private void SetErrors(Error[] value)
        {
            _errors = value;
        }

        /// <summary>
        /// Gets the project for which this box is to display errors.
        /// </summary>
        /// <returns>The project for which this box is to display errors.</returns>
        public Project GetProject()
        {
            return _project;
        }

        /// <summary>
        /// Sets the project for which this box is to display errors.
        /// </summary>
        /// <param name="value">The project for which this box is to display errors.</param>
        private void SetProject(Project value)
        {
            _project = value;
        }

        /// <summary>
        /// Gets the location of this report.
        /// </summary>
        /// <returns>The location of this report.</returns>
        public string GetContext()
        {
            return _location;
        }

        /// <summary>
        /// Sets the location of this report.
        /// </summary>
        /// <param name="value">The location of this report</param>
        public void SetContext(string value)
        {
            _location = value;
        }

        /// <summary>
        /// The window starts at its XAML size and can be resized with the grip.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Disable minimize and maximize buttons in the window's title bar.
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Pass the inputs to the error panel.
            this.errorView.SetProject(GetProject());
            this.errorView.SetProjectPath(GetContext());
            // The errors are shown in reverse order, so the last error in the array appears first;
            // a null array throws here.
            this.errorView.ShowErrors(GetErrors().Reverse());
        }

        /// <summary>
        /// While a job is running the report is only hidden, not closed, so it can be shown again.
        /// </summary>
        private void ErrorReportControl_RunWasCanceled(object sender, ObjectEventArgs<ActionBase> e)
        {
            if (global::AppServices.GetJobProcessor().IsRunning())
            {
                Hide();
            }
            else if (global::AppServices.GetMainWindow().MigrationWasRunFromStaging())
            {
                Hide();
                // Resets the flag so later cancels are handled normally.
                global::AppServices.GetMainWindow().SetMigrationWasRunFromStaging(false);
            }

            // This is checked after the hide branches, so a finished original job closes the
            // window in either case.
            if (global::AppServices.GetJobProcessor().OriginalJobIsDone(e.Object))
            {
                this.Close();
            }
        }

        private void ErrorReportControl_ObjectWasChosen(object sender, ObjectEventArgs<Tuple<string, string>> e)
        {
            // Item1 and Item2 are passed on unchanged to pick the text to select in the workspace.
            global::AppServices.SelectTextInWorkspace(e.Object.Item1, e.Object.Item2);
        }

        private void ErrorReportControl_CopyWasRequested(object sender, ConnectorErrorEventArgs e)
        {
            ClipboardHelper.SetText(e.Value);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows the user interface that allows viewing the provided project and errors.
        /// </summary>
        /// <param name="errors">The errors to view.</param>
        /// <param name="project">The project for which to view the errors.</param>
        /// <param name="location">The current location of this report.</param>
        /// <param name="title">The title of the window.</param>
        public static void ShowErrors(Error[] errors, Project project, string location, string title)
        {
            // Declare ErrorListDialog.
            ErrorListDialog errorReportBox = new ErrorListDialog();

            // Initialize the box.
            errorReportBox.SetErrors(errors);
            errorReportBox.SetProject(project);
            errorReportBox.SetContext(location);

            // Set title.
            if (!String.IsNullOrEmpty(title))
            {
                errorReportBox.Title = title;
            }

            // Show.
            errorReportBox.ShowDialog();
        }

        /// <summary>
        /// Shows the user interface that allows viewing the provided project and error.
        /// </summary>
        /// <param name="error">The error to view.</param>
        /// <param name="project">The project for which to view the error.</param>
        /// <param name="location">The current location of this report.</param>
        public static void ShowError(Error error, Project project, string location)
        {
            // A single error becomes a one-item array shown under a fixed title.
            ShowErrors(new Error[] { error }, project, location, "Error Report");
        }
    }
}
