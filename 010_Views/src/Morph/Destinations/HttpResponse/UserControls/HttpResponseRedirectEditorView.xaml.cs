/*
 * Edits an HTTP redirect pipeline component through a response-code combo box and a URL editor.
 * LoadFromComponent fills both controls from the component, handing the URL editor a Clone() of
 * the stored URL. CollectChanges then compares the live control values with the component and
 * records only the properties that differ, with their old and new values. ApplyMergedEdits writes
 * both control values straight onto the component. The control values are read fresh on each
 * access, so this class keeps no edit state of its own.
 */
using Morph.Controls;

namespace Morph.Destinations.HttpResponse.UserControls
{
    /// <summary>
    /// Interaction logic for HttpResponseRedirectEditorView.xaml
    /// </summary>
    internal sealed partial class HttpResponseRedirectEditorView : PipelineComponentEditor
    {
        /// <summary>
        /// InitializeComponent must run first, because the named RedirectUItl element exists only
        /// once the XAML has been loaded.
        /// </summary>
        public HttpResponseRedirectEditorView(CSContracts.Actions.HttpResponse.HttpResponseRedirect d) : base(d)
        {
            this.InitializeComponent();
            this.RedirectUItl.UpdateControlLayout();
        }
        public CSContracts.Actions.HttpResponse.HttpResponseRedirect Redirect()
        {
            // Each call fetches the base handle again and casts it, so a handle of another type
            // throws InvalidCastException here.
            return (CSContracts.Actions.HttpResponse.HttpResponseRedirect)this.ComponentHandle();
        }
        public override void LoadFromComponent()
        {
            SetResponseCode(Redirect().ResponseCode);
            SetRedirectUrl(Redirect().RedirectUrl.Clone());
        }
        public override void CollectChanges(ComponentChangeSet d)
        {
            if (ResponseCode != Redirect().ResponseCode)
            {
                d.AddChange(Redirect(), nameof(CSContracts.Actions.HttpResponse.HttpResponseRedirect.ResponseCode), Redirect().ResponseCode, ResponseCode);
            }
            if (!RedirectUrl.Equals(Redirect().RedirectUrl))
            {
                d.AddChange(Redirect(), nameof(CSContracts.Actions.HttpResponse.HttpResponseRedirect.RedirectUrl), Redirect().RedirectUrl, RedirectUrl);
            }
        }
        public override bool ComponentIsConfigured()
        {
            // Only the URL editor is checked, so the response code never makes the component count
            // as unconfigured.
            var b = this.RedirectUItl.AssertEditorIsValid(nameof(this.RedirectUItl), null);
            if (!b) return false;
            return true;
        }
        public override void ApplyMergedEdits()
        {
            Redirect().ResponseCode = ResponseCode;
            Redirect().RedirectUrl = RedirectUrl;
        }
        private CSContracts.HttpResponseCode ResponseCode
        {
            get
            {
                return this.ResponseCodeComboBox.SelectedEnumValue<CSContracts.HttpResponseCode>();
            }
        }

        private CSContracts.TypifiedText RedirectUrl
        {
            get
            {
                return this.RedirectUItl.TypifiedText;
            }
        }

        private void SetRedirectUrl(CSContracts.TypifiedText q)
        {
            this.RedirectUItl.Configure(q, this.ProjectPathParameterNames());
        }
    }
}
