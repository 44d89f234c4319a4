/*
 * Edits a new Parameter in a modal window and adds it to the current project. ShowParameterDialog
 * makes the requested name unique among the project's parameter names, builds the parameter and
 * shows the window. On Loaded the window takes a copy of the project's parameter collection, then
 * fills the name, note and parameter editor. The Enter key and the OK button both run
 * UpdateParameterDialog, which validates, writes the name and note, adds the parameter, records
 * the old and new collections as one undoable change, marks the workspace changed and evaluates
 * the parameters again. DialogResult is set only when that method returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;

namespace Editors
{
	/// <summary>
	/// Interaction logic for ParameterNameDialog.xaml
	/// </summary>
	internal sealed partial class ParameterEditorWindow : DialogWindow
	{
        #region Fields

        /// <summary>
        /// Set by ShowParameterDialog before ShowDialog, so it is never null when Loaded fires.
        /// </summary>
        private Parameter _parameter;
        /// <summary>
        /// Copy of the project's parameters taken on load, before the new one is added; it is the
        /// old value in the undo record.
        /// </summary>
        private ParameterCollection _parameters;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterEditorWindow"/> class.
        /// </summary>
        public ParameterEditorWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.LoadParameterHandler);
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Gets the Parameter.
        /// </summary>
        /// <returns>The Parameter.</returns>
        public Parameter GetEditedParameter()
        {
            return _parameter;
        }

        /// <summary>
        /// Sets the Parameter.
        /// </summary>
        /// <param name="value">The new Parameter.</param>
        private void SetEditedParameter(Parameter value)
        {
            _parameter = value;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.RoutedEventArgs"/> that contains event data; this event data is reported in the 
        /// <see cref="F:System.Windows.FrameworkElement.InitializedEvent"/> attached event.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing keeps the content from setting the window size, so the grip can resize
            // it freely.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        #region Event Handlers

        /// <summary>
        /// Loads the Parameter.
        /// </summary>
        /// <param name="sender">Standard Object</param>
        /// <param name="e">Standard EventArgs</param>
        private void LoadParameterHandler(object sender, System.EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            this.BindControl<Button>(ResourceStrings.Get(-272419773), new string[0]);

            // Runs from Loaded, after ShowParameterDialog has already assigned the edited
            // parameter.
            this.LoadParameterDialog();
            NameTextBox.Focus();
        }

        /// <summary>
        /// Event handler for KeyDown.
        /// </summary>
        /// <param name="sender">Standard Object</param>
        /// <param name="e">Standard KeyEventArgs</param>
        private void ParameterEditorWindowKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Enter works like OK: the window closes only when validation and the update succeed.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (this.UpdateParameterDialog())
                {
                    this.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Event handler for OkClick.
        /// </summary>
        /// <param name="sender">Standard Object</param>
        /// <param name="e">Standard RoutedEventArgs</param>
        private void OkClickHandler(object sender, RoutedEventArgs e)
        {
            if (this.UpdateParameterDialog())
            {
                this.DialogResult = true;
            }
        }

        #endregion // Event Handlers

        private void LoadParameterDialog()
        {
            // The copy must be taken before any change so that CreatePropertiesUndoAction can
            // compare the old and new collections.
            _parameters = AppActions.GetProject().Parameters.Clone();

            this.SetNameText(this.GetEditedParameter().Name);
            ParameterEditor.Parameter = this.GetEditedParameter();

            this.SetNoteText(this.GetEditedParameter().Note);
        }

        private bool UpdateParameterDialog()
        {
            if (!this.ValidateDialog())
            {
                return false;
            }

            // The name and note are written before the parameter is added, and the undo record is
            // built after the add, so the difference includes the new parameter. Exceptions from
            // these steps go to ReportError.
            try
            {
                this.GetEditedParameter().Name = this.GetNameText();
                this.GetEditedParameter().Note = this.GetNoteText();
                AppActions.GetProject().Parameters.Add(this.GetEditedParameter());

                DifferenceSink changes = this.CreatePropertiesUndoAction();
                ErrorLogger.Log(changes);
                AppActions.GetWorkspace().MarkChanged();
                AppActions.GetWorkspace().PushAction(
                    new TransformationObject(AppActions.GetWorkspace(), changes, null));

                // Evaluating in the project's global context after the add gives the new parameter
                // a computed value.
                Morph.Engine.Parameters.Evaluate(
                    Morph.Engine.EvaluationContext.GlobalExpressionContext(AppActions.GetProject()));
            }
            catch (System.Exception ex)
            {
                this.ReportError(ex);
            }

            return true;
        }

        private bool ValidateDialog()
        {
            // Checks run in this order: the name is filled in, the name is valid, the editor is
            // valid, the name is unique. The first failure shows its message and stops.
            if (!ValidationHelper.ValidateRequired(this.NameTextBox, Morph.Properties.Resources.NAME_MUST_BE_FILLED_IN_MESSAGE, false, null))
            {
                return false;
            }

            if (!ValidationUtil.IsValidParameterName(this.NameTextBox.Text))
            {
                NameTextBox.Focus();
                MessageBoxUtil.ErrorMessageBox(
                    Morph.Properties.Resources.PARAMETER_NAME_INVALID_MESSAGE,
                    (string)null);
                return false;
            }

            if (!this.ParameterEditor.IsValid())
            {
                return false;
            }

            // The new name is appended to the existing names, and any duplicate means a clash. For
            // example, existing names Rate and Year plus a new Rate give Rate twice, so the dialog
            // is rejected.
            System.Collections.Generic.List<string> newNames = new System.Collections.Generic.List<string>(AppActions.GetProject().Parameters.Names);
            newNames.Add(this.GetNameText());

            if (ListHelper.HasItems<string>(StringUtil.GetDuplicateStrings(newNames, false)))
            {
                NameTextBox.Focus();
                MessageBoxUtil.ErrorMessageBox(Morph.Properties.Resources.PARAMETERS_ALREADY_EXISTS_MESSAGE, (string)null);
                return false;
            }

            return true;
        }

        private DifferenceSink CreatePropertiesUndoAction()
        {
            DifferenceSink action =
                new DifferenceSink(AppActions.GetProject());

            // One property entry whose old value is the copy taken on load and whose new value is
            // the project's current collection.
            action.AddProperty(
                Morph.Properties.Resources.PROJECT_PARAMETERS,
                    _parameters,
                    AppActions.GetProject().Parameters);

            return action;
        }

        private string GetNameText()
        {
            return NameTextBox.Text;
        }

        private void SetNameText(string value)
        {
            NameTextBox.Text = value;
        }

        private string GetNoteText()
        {
            return NoteTextBox.Text;
        }

        private void SetNoteText(string value)
        {
            NoteTextBox.Text = value;
        }

        #endregion // Methods

        #region Static Methods

        /// <summary>
        /// Call to get a new parameter using the standard dialog window.
        /// </summary>
        /// <param name="name">The name of the new parameter.</param>
        /// <param name="type">The type of the new parameter.</param>
        /// <param name="value">The assigned value of the new parameter.</param>
        /// <returns>Returns the new parameter if the user clicked OK, otherwise returns null.</returns>
        public static Parameter ShowParameterDialog(string name, ParameterType type, string value)
        {
            // The default name is made unique before the window opens, although the user can still
            // change it.
            name = MorphUtil.GetUniqueName(name, AppActions.GetProject().Parameters.Names);
            ParameterEditorWindow dialog = new ParameterEditorWindow();
            dialog.SetEditedParameter(new Parameter(name, type, value));

            // ShowDialog returns a nullable bool; closing or cancelling gives false or null, so
            // only OK returns the parameter.
            if (dialog.ShowDialog() == true)
            {
                return dialog.GetEditedParameter();
            }

            return null;
        }

        #endregion // Static Methods
    }
}
