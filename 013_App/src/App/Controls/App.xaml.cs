using Morph.Wpf.Common.Utils;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;

namespace App.Controls
{
    public sealed partial class SingleInstanceApp : Application
    {
        private Mutex instanceMutex;
        private bool contentLoaded;
        private readonly object mutexLock = new object();
        public SingleInstanceApp()
        {
        }
        protected override async void OnStartup(StartupEventArgs e)
        {
            if (!this.AcquireInstanceMutex())
                return;
            base.OnStartup(e);
            AppState.Initialize();
            await AppState.OnMainLauncherAppAsync(e.Args.Contains(ResourceStrings.aau(-1182738246)));
        }
        protected override void OnExit(ExitEventArgs e)
        {
            ReleaseInstanceMutex();
            base.OnExit(e);
            AppState.Exit();
        }
        private bool AcquireInstanceMutex()
        {
            bool flag;
            instanceMutex = new Mutex(true, ResourceStrings.aau(-1182738291), out flag);
            if (!flag)
            {
                instanceMutex = null;
                if (!ControllerCallbacks.ShowRunningInstance())
                    MessageBoxUtil.ErrorMessageBox(ResourceStrings.aau(-1182738180));
                Application.Current.Shutdown(100);
                return false;
            }
            return true;
        }
        private void ReleaseInstanceMutex()
        {
            lock (mutexLock)
            {
                if (instanceMutex == null)
                    return;
                instanceMutex.ReleaseMutex();
                instanceMutex.Close();
                instanceMutex = null;
            }
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void LoadComponentOnce()
        {
            if (contentLoaded)
                return;
            contentLoaded = true;
            InitializeComponent();
        }
        [STAThread]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public static void Main()
        {
            SingleInstanceApp app = new SingleInstanceApp();
            app.LoadComponentOnce();
            app.Run();
        }
    }
}
