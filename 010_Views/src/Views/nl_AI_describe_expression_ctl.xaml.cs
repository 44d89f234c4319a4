/*
 * Control that turns a prompt typed by the user into an expression by calling an AI service
 * client. It checks the result with the formula parser and reports the outcome to the host through
 * events. The host supplies the client and two optional line lists through the Get/Set pairs, and
 * GenerateExpressionAsync reads them on each run. Each request records the prompt in
 * RecentStringList, moves the history cursor onto it, disables editing while the call is pending
 * and cancels any earlier request still running. The m_ctsGenerating field marks the newest
 * request, and only that request's completion restores the controls.
 */
#nullable enable annotations

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

using Serilog;

using Morph;
using Morph.Ai;
using Morph.Purchase;
using Morph.Controls;
using Morph.Licensing;
using Morph.CSContracts;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Engine.Expressions;

namespace Views
{
    /// <summary>
    /// User control for creating expressions using natural language.
    /// </summary>
    internal sealed partial class ExpressionAssistant : UserControl
    {
        /// <summary>
        /// Client used for every request; GenerateExpressionAsync calls it without a null check, so
        /// the host must set it before a prompt is sent.
        /// </summary>
        private MorphAiServiceClient? m_serviceClient;
        /// <summary>
        /// Backing values for the FieldNames and FunctionNames accessors; null is allowed and
        /// becomes an empty list when a request is built.
        /// </summary>
        private IEnumerable<string>? m_supplementalSetupLines = null;
        private IEnumerable<string>? m_supplementalEpilogueLines = null;
        /// <summary>
        /// Index into RecentStringList used for history navigation; it equals Count when the cursor
        /// is past the newest entry. For example, 3 entries give 3, and Previous is enabled because
        /// index 2 is valid.
        /// </summary>
        private int c_expressionCursorPosition;
        /// <summary>
        /// True while a request is pending; SetButtonsEnabledStates disables the editor, save and
        /// navigation buttons while it is set.
        /// </summary>
        private bool m_generatingExpression = false;
        /// <summary>
        /// Token source of the newest request, or null when none is pending. CancelGeneration
        /// cancels it, and the finally block of GenerateExpressionAsync compares against it to tell
        /// whether its own request is still the newest.
        /// </summary>
        private CancellationTokenSource? m_ctsGenerating;



        #region Constructor, properties, events setup

        public ExpressionAssistant()
        {
            InitializeComponent();

            // Start past the newest prompt in the history
            c_expressionCursorPosition = RecentStringList.Count();

            // With no request pending, only the history cursor decides whether Previous and Next
            // start enabled.
            SetButtonsEnabledStates();
        }

        public MorphAiServiceClient GetAiClient() { return m_serviceClient; }
        public void SetAiClient(MorphAiServiceClient value) { m_serviceClient = value; }

        public IEnumerable<string>? GetFieldNames() { return m_supplementalSetupLines; }
        public void SetFieldNames(IEnumerable<string> value) { m_supplementalSetupLines = value; }

        public IEnumerable<string>? GetFunctionNames() { return m_supplementalEpilogueLines; }
        public void SetFunctionNames(IEnumerable<string> value) { m_supplementalEpilogueLines = value; }

        /// <summary>
        /// Informs the host UI that expression generation has started.
        /// </summary>
        public event EventHandler? GenerationStarted;

        /// <summary>
        /// Informs the host UI that a valid expression has been generated.
        /// </summary>
        public event StringEventHandler? ExpressionGenerated;

        /// <summary>
        /// Informs the host UI that the generated expression is not valid
        /// or that the generation has failed.
        /// </summary>
        public event StringEventHandler? ValidationFailed;

        /// <summary>
        /// Informs the host UI that some error has been encountered.
        /// </summary>
        public event ErrorEventHandler2? GenerationFailed;

        /// <summary>
        /// Informs the host UI that the prompt text box has received keyboard focus.
        /// </summary>
        public event EventHandler? FocusChanged;

        protected void OnGenerationStarted(EventArgs e)
        {
            if (GenerationStarted != null)
                GenerationStarted(this, e);
        }

        protected void OnExpressionGenerated(StringEventArgs e)
        {
            if (ExpressionGenerated != null)
                ExpressionGenerated(this, e);
        }
        protected void OnExpressionGenerated(string s)
        {
            OnExpressionGenerated(new StringEventArgs(s));
        }

        protected void OnValidationFailed(StringEventArgs e)
        {
            if (ValidationFailed != null)
                ValidationFailed(this, e);
        }

        protected void OnValidationFailed(string s)
        {
            OnValidationFailed(new StringEventArgs(s));
        }

        protected void OnGenerationFailed(ErrorEventArgs2 e)
        {
            if (GenerationFailed != null)
                GenerationFailed(this, e);
        }

        protected void OnGenerationFailed(Exception exception, string moreInformation)
        {
            if (GenerationFailed != null)
                GenerationFailed(this, new ErrorEventArgs2(exception, moreInformation));
        }

        protected void OnFocusChanged(EventArgs e)
        {
            if (FocusChanged != null)
                FocusChanged(this, e);
        }
        #endregion



        #region General methods

        async Task GenerateExpressionAsync()
        {
            // In the free version the purchase wizard opens instead, and nothing is validated,
            // recorded or sent.
            if (LicenseManager.IsFreeVersion())
            {
                PurchaseWizard.ShowPurchaseWizard();
                return;
            }

            // Stops if the prompt box fails validation or the user has not given third-party
            // consent; in both cases no field has been changed yet.
            if (!ValidationHelper.ValidateTextBox(ExpressionTextBox, "AI expression generation", false, null, false))
                return;
            if (!Global.GetUserThirdPartyConsent(Window.GetWindow(this)))
                return;

            // Set before the try so the finally block clears it and re-enables the buttons, even on
            // cancellation or failure, unless a newer request has taken over.
            m_generatingExpression = true;
            // Stays null if an exception happens before the token source is created, and the
            // finally block then treats this request as the owner of the controls.
            CancellationTokenSource? cts = null;
            OnGenerationStarted(EventArgs.Empty);

            try
            {
                // Cancels a still-running earlier request before this request's token source
                // replaces the field.
                CancelGeneration();
                IEnumerable<string> L_supplementalSetupLines = GetFieldNames() ?? new List<string>();
                IEnumerable<string> L_supplementalEpilogueLines = GetFunctionNames() ?? new List<string>();
                RecentStringList.Add(GetPromptText());
                // The cursor moves to the last index, Count - 1, for example 2 when the list now
                // holds 3 prompts.
                c_expressionCursorPosition = RecentStringList.Count() - 1;
                WpfUtil.EnableControls(false, ExpressionTextBox, ExpressionEditor);
                WpfUtil.SetVisibility(true, GeneratingIndicator);
                // Both the local and the field point to the new source; a later request overwrites
                // only the field, so this request can still recognise its own source.
                cts = m_ctsGenerating = new CancellationTokenSource();
                string rawGeneratedText = await GetAiClient().GenerateExpression(GetPromptText(), L_supplementalEpilogueLines.ToArray(), L_supplementalSetupLines.ToArray(), m_ctsGenerating.Token);

                // A parse error sends the generated text to ValidationFailed. Text that is empty
                // and has no parse error raises no event at all.
                var parseError = Formula.getParseError(rawGeneratedText)?.Value;
                if (parseError != null)
                {
                    OnValidationFailed($"AI generated the following, which is not valid: {rawGeneratedText}.\nError: {parseError.Error}");
                }
                else if (!string.IsNullOrEmpty(rawGeneratedText))
                {
                    // Generated, valid expression is ready
                    OnExpressionGenerated(rawGeneratedText);
                }
            }
            catch (OperationCanceledException)
            { /* operation canceled by another prompt; this is to be expected and ignored */ }
            catch (GenerationFailureException ex)
            {
                // Failures reported by the generation service reach the host as validation
                // messages, not as errors.
                OnValidationFailed(ex.Message);
            }
            catch (Exception ex)
            {
                OnGenerationFailed(ex, string.Empty);
            }
            finally
            {
                // Only the newest request, or one that failed before creating its source, clears
                // the flag, re-enables the controls, hides the indicator and resets the field. An
                // older request cancelled by a newer one skips this, so the newer request's busy
                // state stays in place.
                if (cts == null || cts == m_ctsGenerating)
                {
                    m_generatingExpression = false;
                    WpfUtil.EnableControls(true, ExpressionTextBox, ExpressionEditor);
                    WpfUtil.SetVisibility(false, GeneratingIndicator);
                    SetButtonsEnabledStates();
                    m_ctsGenerating = null;
                }
                // Each request disposes its own source, whether or not it was the newest.
                cts?.Dispose();
            }
        }

        public void CancelGeneration()
        {
            // Cancels the pending request, if any; the field is cleared by that request's finally
            // block, not here.
            m_ctsGenerating?.Cancel();
        }

        public void FocusEditor()
        {
            ExpressionTextBox.Focus();
        }

        public void InsertText(string txt)
        {
            // Insertion is ignored while the box is disabled, as it is during generation, and for
            // null or empty text.
            if (ExpressionTextBox.IsEnabled)
            {
                if (!string.IsNullOrEmpty(txt))
                {
                    // Sets the insertion point on the expression textbox
                    int oldStart = ExpressionTextBox.SelectionStart;
                    ExpressionTextBox.SelectedText = txt;
                    ExpressionTextBox.SelectionLength = 0;
                    ExpressionTextBox.SelectionStart = oldStart + txt.Length;
                    ExpressionTextBox.Focus();
                }
            }
        }

        #endregion
    }
}
