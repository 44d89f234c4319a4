/*
 * Edits an HttpResponseError action through its controls. LoadState copies the action's response
 * code, include-message flag, error code and error message into the controls. CollectChanges
 * records each value that differs from the action as a named change, and SaveState writes the
 * control values back to the action. The include-message checkbox shows or hides the error fields.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions.HttpResponse;
using Morph.Wpf.Common.Utils;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Editor for the <see cref="HttpResponseError"/> action.
    /// </summary>
    internal sealed partial class HttpResponseErrorEditor : HttpResponseEditorBase
    {
        public HttpResponseErrorEditor(HttpResponseError cmd)
            : base(cmd)
        {
            InitializeComponent();
            this.ErrorCode_.HideListOption();
            this.ErrorMessage_.HideListOption();
        }

        /// <summary>
        /// Hides the base GetResponse behind a cast, so it throws InvalidCastException if the base
        /// holds a different response type.
        /// </summary>
        public new HttpResponseError GetResponse() => (HttpResponseError)base.GetResponse();

        public override void LoadState()
        {
            SetResponseCode(this.GetResponse().ResponseCode);
            SetIncludeErrorMessage(this.GetResponse().IncludeErrorMessage);
            // The fields receive Clone() results rather than the action's own TypifiedText
            // instances, and SaveState likewise assigns clones back.
            SetErrorCode(this.GetResponse().ErrorCode.Clone());
            SetErrorMessage(this.GetResponse().ErrorMessage.Clone());
            // Runs after the checkbox is set, so the error fields' visibility matches the loaded
            // flag.
            this.SetErrorMessageElements();
        }

        /// <summary>
        /// Each differing value adds one entry of action, property name, old value and new value;
        /// when nothing differs, the collection is left as it was.
        /// </summary>
        public override void CollectChanges(NamedItemCollection changes)
        {
            if (ResponseCode != this.GetResponse().ResponseCode)
            {
                changes.AddItem(this.GetResponse(), ResourceStrings.ResolveString(548626969), this.GetResponse().ResponseCode, this.ResponseCode);
            }

            if (IncludeErrorMessage != this.GetResponse().IncludeErrorMessage)
            {
                changes.AddItem(this.GetResponse(), ResourceStrings.ResolveString(548626950), this.GetResponse().IncludeErrorMessage, this.IncludeErrorMessage);
            }

            // The error code and message are compared only while the checkbox is checked, so edits
            // to them are not recorded when it is cleared, although SaveState still writes both.
            if (this.IncludeErrorMessage)
            {
                if (!this.ErrorCode.Equals(this.GetResponse().ErrorCode))
                {
                    changes.AddItem(this.GetResponse(), ResourceStrings.ResolveString(548626988), this.GetResponse().ErrorCode, this.ErrorCode);
                }
                if (!this.ErrorMessage.Equals(this.GetResponse().ErrorMessage))
                {
                    changes.AddItem(this.GetResponse(), ResourceStrings.ResolveString(548630263), this.GetResponse().ErrorMessage, this.ErrorMessage);
                }
            }
        }

        public override void SaveState()
        {
            this.GetResponse().ResponseCode = this.ResponseCode;
            this.GetResponse().IncludeErrorMessage = this.IncludeErrorMessage;
            this.GetResponse().ErrorCode = this.ErrorCode.Clone();
            this.GetResponse().ErrorMessage = this.ErrorMessage.Clone();
        }

        #region Private Methods
        private void SetErrorMessageElements()
        {
            WpfUtil.SetVisibility(this.IncludeErrorMessage, ErrorCodeLabel, this.ErrorCode_, ErrorMessageLabel, this.ErrorMessage_);
            // Showing or hiding the error fields changes the content height. The ?. lets this run
            // before the editor has an action container.
            GetActionContainer()?.Resize();
        }

        private void IncludeErrorMessage_Click(object sender, RoutedEventArgs e)
        {
            // Toggling the checkbox only changes visibility here; the action itself changes in
            // SaveState.
            this.SetErrorMessageElements();
        }

        private HttpResponseCode ResponseCode => this.ResponseCode_.SelectedEnumValue<HttpResponseCode>();

        private void SetResponseCode(HttpResponseCode value)
        {
            // Only the four error codes the response reads are offered, as the success editor
            // offers the success codes.
            this.ResponseCode_.InitializeInclude(value, new[] { HttpResponseCode.BadRequest, HttpResponseCode.Unauthorized, HttpResponseCode.Forbidden, HttpResponseCode.InternalServerError });
        }

        /// <summary>
        /// Reading IsChecked.Value requires the checkbox never to be indeterminate, since a null
        /// IsChecked makes .Value throw InvalidOperationException.
        /// </summary>
        private bool IncludeErrorMessage => this.IncludeErrorMessage_.IsChecked.Value;

        private void SetIncludeErrorMessage(bool value)
        {
            this.IncludeErrorMessage_.IsChecked = value;
        }

        private TypifiedText ErrorCode => this.ErrorCode_.TypifiedText;

        private void SetErrorCode(TypifiedText value)
        {
            this.ErrorCode_.SetValueWithColumns(value, GetFirstInput());
        }

        private TypifiedText ErrorMessage => this.ErrorMessage_.TypifiedText;

        private void SetErrorMessage(TypifiedText value)
        {
            this.ErrorMessage_.SetValueWithColumns(value, GetFirstInput());
        }
        #endregion
    }
}
