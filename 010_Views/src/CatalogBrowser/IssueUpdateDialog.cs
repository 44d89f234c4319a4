/*
 * A WPF dialog that shows an update-issue command: the constructor hands the view model to the
 * base and then loads its XAML markup once per instance. GetIssueCommand casts the base's lpw()
 * result back to the command type. ApplyBindings forwards to an empty override, and the remaining
 * overrides do nothing.
 */
#pragma warning disable
namespace CatalogBrowser
{
    using System.Windows;

    internal sealed class IssueUpdateDialog : global::CatalogBrowser.IssueCommandViewBase,
        global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Guards InitializeComponent so the markup loads at most once per instance; Connect also
        /// sets it.
        /// </summary>
        private bool _contentLoaded;

        public IssueUpdateDialog(global::Morph.CSContracts.Commands.IssueCommandUpdateIssue viewModel)
        : base(viewModel)
        {
            this.InitializeComponent();
        }

        public global::Morph.CSContracts.Commands.IssueCommandUpdateIssue GetIssueCommand()
        {
            // Casting through object compiles whatever lpw() is declared to return, but throws
            // InvalidCastException at runtime if the result is not this command type.
            return (global::Morph.CSContracts.Commands.IssueCommandUpdateIssue)(object)base.lpw();
        }

        public override void ApplyBindings()
        {
            // The target override below is empty, so this call has no effect.
            this.__n55ff4ac8c414becccd5c0e27();
        }

        public override void HandleUpdate(global::CatalogBrowser.UpdateArgs args)
        {
        }

        public override void ResetState() { }

        public override void ValidateInput() { }

        public override void __n55ff4ac8c414becccd5c0e27() { }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }

            this._contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/PeroCore;component/views/issueview.xaml", global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(
            global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ignores connectionId and target and only marks content as loaded, so a later
            // InitializeComponent returns early.
            this._contentLoaded = true;
        }
    }
}
