/*
 * Opens a modal dialog that creates a parameter under a unique name, then on OK validates the
 * input, adds the parameter to a cloned copy of the application's parameters, evaluates that copy,
 * installs it as the application's parameters and records the change in history. EditParameter
 * builds the initial parameter before ShowDialog, and the Loaded handler then clones the current
 * parameters into paramMemory and fills the controls, so paramMemory exists only after the window
 * has loaded. The OK button and the Return key both go through OkAndClose, and only its true
 * result sets DialogResult, which closes the window and lets EditParameter raise the static saved
 * event and return the parameter.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for ParameterEditDialog.xaml
    /// </summary>
    internal sealed partial class ParameterEditDialog : DialogWindow
    {
        /// <summary>
        /// The parameter being created; EditParameter sets it before showing the dialog, and
        /// OkAndClose overwrites its Name and Note from the text boxes.
        /// </summary>
        private Morph.CSContracts.Parameters.Parameter param;
        /// <summary>
        /// Working clone of the application's parameters; the new parameter is added here, and the
        /// clone replaces the application's collection only once evaluation has passed.
        /// </summary>
        private ParameterCollection paramMemory;
        /// <summary>
        /// Static, so handlers added through AddSavedHandler fire after a successful save in any
        /// instance of this dialog.
        /// </summary>
        private static EventHandler saved;

        public ParameterEditDialog()
        {
            this.InitializeComponent();
            // Setup waits for Loaded, by which time EditParameter has already called SetParameter,
            // so param is available when the controls are filled.
            this.Loaded += (s, e) => {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);
                LoadStyles<Button>("okButton");
                InitializeParamsUI();
                nameBox.Focus();
            };
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <returns>The parameter.</returns>
        public Morph.CSContracts.Parameters.Parameter GetParameter()
        {
            return param;
        }

        private void SetParameter(Morph.CSContracts.Parameters.Parameter parameter)
        {
            this.param = parameter;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Creates a new parameter.
        /// </summary>
        public static Morph.CSContracts.Parameters.Parameter EditParameter(
            string paramName,
            ParameterType paramType,
            string paramNote)
        {
            // Compared against ShowDialog's nullable bool, so only an explicit true counts as
            // saved; false or null makes EditParameter return null.
            bool dialogResult = true;

            // Get Unique name for added param
            paramName = UniqueNameGenerator.GetUniqueName(paramName, AppServices.GetDefault().Parameters.Names);

            var d = new ParameterEditDialog();

            d.SetParameter(new Morph.CSContracts.Parameters.Parameter(paramName, paramType, paramNote));

            if (d.ShowDialog() == dialogResult)
            {
                // Raised with the dialog as sender, before the parameter is returned to the
                // caller.
                OnSaved(d, EventArgs.Empty);
                return d.GetParameter();
            }
            return null;
        }

        public static void AddSavedHandler(EventHandler handler)
        {
            saved += handler;
        }

        public static void RemoveSavedHandler(EventHandler handler)
        {
            saved -= handler;
        }

        protected static void OnSaved(object sender, EventArgs e)
        {
            saved?.Invoke(sender, e);
        }

        private bool OkAndClose()
        {
            // The validation steps show their own messages; returning false keeps the dialog open
            // with the input intact.
            if (!IsInputValid())
            {
                return false;
            }

            // Any exception from here on is reported and the method returns false, so the
            // dialog stays open rather than closing as saved.
            try
            {
                param.Name = GetParamName();
                param.Note = GetParamNote();

                // Add the parameter to the parameter set,
                // so that any linked references get resolved when
                // the parameters are evaluated on the next step.
                paramMemory.Add(param);

                // Built before AppServices' parameters are replaced, so the recorder receives the
                // old collection alongside paramMemory as the new one.
                var t = MakeModifyParametersWorkItem();

                // Update UI state.
                ActivityLog.FinalizeHistoryChangeableActivity(t);

                var aq = AppServices.GetDefault().Copy();
                aq.Parameters = paramMemory;
                // Evaluation runs on a copy of the services holding paramMemory, so if it throws,
                // the application's own parameters are still unchanged.
                Morph.Engine.Parameters.Evaluate(
                    Morph.Engine.EvaluationContext.GlobalExpressionContext(aq));

                AppServices.GetDefault().Parameters = paramMemory;

                // Add the updated parameters to the project history.
                AppServices
                .GetHistory()
                .Truncate();

                // The recorder made above is wrapped in an undo command and added to history after
                // the truncation.
                AppServices
                .GetHistory()
                .Add(new ChartUndoCommand(
                    AppServices.GetHistory(),
                    t,
                    null));
            }
            catch (Exception e)
            {
                // The error is reported first; the method then returns false, so neither the OK
                // button nor the Return key sets DialogResult.
                ReportError(e, null);
                // Taken out again, so a retried OK does not see its own name as a duplicate.
                paramMemory.Remove(param);
                return false;
            }

            return true;
        }

        private bool IsInputValid()
        {
            // Checks run in order and stop at the first failure: name text, parameter-name rules,
            // the value editor, then duplicates.
            if (!ColumnNameValidator.IsTextValid(nameBox, "name", false, null))
            {
                return false;
            }

            if (!ValidationUtil.IsValidParameterName(nameBox.Text))
            {
                nameBox.Focus();
                MessageService.ShowError("Invalid parameter name.", this);
                return false;
            }

            if (!valueEditor.IsValid())
            {
                return false;
            }

            // Duplicate check.
            var names = paramMemory.Names.ToList();
            // paramMemory does not hold the new parameter yet, so its name is appended to the
            // existing names; for example, existing names a and b plus a typed b give the
            // duplicate b and the check fails.
            names.Add(GetParamName());
            if (CollectionChecks.HasAny(StringUtil.GetDuplicateStrings(names, false)))
            {
                nameBox.Focus();
                MessageService.ShowError("Duplicate parameter names are not permitted.", this);
                return false;
            }

            return true;
        }

        private ChangeRecorder MakeModifyParametersWorkItem()
        {
            // Create the command.
            var item = new ChangeRecorder(AppServices.GetDefault());
            // Records the change under "modifyParameters" with the current application parameters
            // as the old set and paramMemory as the new one.
            item.SetParamArgs("modifyParameters", AppServices.GetDefault().Parameters, paramMemory);
            return item;
        }

        private void dje_qB7HWLLAJN8VAEN6GL9XK5NSMTRZ5GVRPAWMQXV743JULKC589RBQ_ejd(object sender, KeyEventArgs e)
        {
            // Return acts like the OK button, closing only when OkAndClose succeeds.
            if (e.Key == Key.Return)
            {
                bool okb = OkAndClose();
                if (okb)
                {
                    DialogResult = true;
                }
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            bool ok = OkAndClose();
            if (ok)
            {
                DialogResult = true;
            }
        }

        private void InitializeParamsUI()
        {
            // The clone is taken when the window loads, so later changes to the application's
            // parameters are not seen by this dialog.
            paramMemory = AppServices.GetDefault().Parameters.Clone();

            LoadParamName(param.Name);

            // The value editor receives the parameter object itself, whereas name and note go
            // through the text boxes and are copied back only in OkAndClose.
            valueEditor.Parameter = param;

            LoadParamNote(param.Note);
        }

        private string GetParamName()
        {
            return nameBox.Text;
        }

        private void LoadParamName(string value)
        {
            nameBox.Text = value;
        }

        private string GetParamNote()
        {
            return noteBox.Text;
        }

        private void LoadParamNote(string value)
        {
            noteBox.Text = value;
        }
    }
}
