namespace App.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using Morph.Engine;
    using Morph.FSContracts;
    using System.Windows.Controls.Primitives;
    using Morph.DataServices;

    internal sealed class WorkflowEditorLauncher : UserControl, IComponentConnector
    {
        private bool contentLoaded;

        private string serverFilePath = string.Empty;

        internal Button OpenButton;

        public event EventHandler WorkflowOpened;

        public WorkflowEditorLauncher()
        {
            this.InitializeComponent();
        }

        public string GetServerFilePath()
        {
            return this.serverFilePath;
        }

        public void SetServerFilePath(string e)
        {
            this.serverFilePath = e;
        }

        private void OpenButton_Click(object e, RoutedEventArgs s)
        {
            this.OpenWorkflow();
        }

        private void CloseButton_Click(object e, RoutedEventArgs s)
        {
            WpfUtil.SetVisibility(false, new UIElement[]
            {
                this
            });
        }

        private void OpenWorkflow()
        {
            string text = WorkflowPathPicker.ResolveWorkflowPath(this.GetServerFilePath(), Window.GetWindow(this));
            if (!string.IsNullOrEmpty(text) && AppContext2.GetWorkspace().OpenWorkflow(text, true))
            {
                AppContext2.GetMainView().SwitchMode(Morph.AppMode.WorkflowEditor);
                AppContext2.GetWorkspace().SetOpenedFromServer(true);
                AppContext2.GetSettings().ServerFilePath = this.GetServerFilePath();
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this
                });
                this.RaiseWorkflowOpened(EventArgs.Empty);
            }
        }

        protected void RaiseWorkflowOpened(EventArgs e)
        {
            if (this.WorkflowOpened != null)
            {
                this.WorkflowOpened(this, e);
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri("/Morph.Server;component/windows/filecommands/openinmorphbutton.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type e, string s)
        {
            return Delegate.CreateDelegate(e, this, s);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int e, object s)
        {
            if (e != 1)
            {
                this.contentLoaded = true;
                return;
            }
            this.OpenButton = (Button)s;
            this.OpenButton.Click += new RoutedEventHandler(this.OpenButton_Click);
        }
    }
}
