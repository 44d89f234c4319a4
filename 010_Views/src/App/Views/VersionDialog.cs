#pragma warning disable 1591
namespace App.Views
{
    internal sealed class VersionDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector
    {
        private System.Version currentVersion;
        private System.Version availableVersion;
        internal System.Windows.Controls.TextBlock CurrentVersionText;
        internal System.Windows.Controls.TextBlock AvailableVersionText;
        internal System.Windows.Controls.Button InstallButton;
        internal System.Windows.Controls.Button OkButton;
        private bool contentLoaded = false;
        public VersionDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        public System.Version GetCurrentVersion()
        {
            return currentVersion;
        }
        private void SetCurrentVersion(System.Version version)
        {
            currentVersion = version;
        }
        public System.Version GetAvailableVersion()
        {
            return availableVersion;
        }
        private void SetAvailableVersion(System.Version version)
        {
            availableVersion = version;
        }
        protected override void OnInitialized(System.EventArgs e)
        {
            SizeToContent = System.Windows.SizeToContent.Height;
            base.OnInitialized(e);
        }
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            CurrentVersionText.Text = string.Format(StringLookup.Get(- 1811325846), GetCurrentVersion().Major, GetCurrentVersion().Minor, GetCurrentVersion().Build);
            AvailableVersionText.Text = string.Format(StringLookup.Get(- 1811325846), GetAvailableVersion().Major, GetAvailableVersion().Minor, GetAvailableVersion().Build);
        }
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs args)
        {
            DialogResult = true;
        }
        public static bool ShowUpdateDialog(System.Version current, System.Version available, System.Windows.Window owner)
        {
            VersionDialog created = new VersionDialog();
            created.SetCurrentVersion(current);
            created.SetAvailableVersion(available);
            VersionDialog dialog = created;
            if (owner != null)
            {
                dialog.Owner = owner;
            }
            return dialog.ShowDialog().Value;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.Get(- 1811325548), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                CurrentVersionText = (System.Windows.Controls.TextBlock)target;
                break;
            case 2:
                AvailableVersionText = (System.Windows.Controls.TextBlock)target;
                break;
            case 3:
                InstallButton = (System.Windows.Controls.Button)target;
                break;
            case 4:
                OkButton = (System.Windows.Controls.Button)target;
                OkButton.Click += OnOkClick;
                break;
            default:
                contentLoaded = true;
                break;
            }
        }
    }
}
#pragma warning restore 1591
