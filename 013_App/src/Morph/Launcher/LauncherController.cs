/*
 * Hosts the launcher commands as a WCF service on a named-pipe endpoint, so callers outside this
 * object can ask the running application to open a job, reload settings or show its main window.
 * Each command wraps its work in an Action and queues it as a task rather than running it inline,
 * so the call returns before the work finishes. Start must run before any command can arrive, and
 * Stop closes the one host that all instances share.
 */
namespace Morph.Launcher {
    using System;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;

    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Launcher;

    public partial class LauncherController : ILauncherController {
        /// <summary>
        /// Shared by every controller instance, so one flag blocks commands for all callers.
        /// </summary>
        static bool isModalDialogShown;
        public static bool IsModalDialogShown {
            get { return isModalDialogShown; }
            set { isModalDialogShown = value; }
        }
      
        /// <summary>
        /// Returns false when the request is refused, and true once the job is queued, not when it
        /// has finished.
        /// </summary>
        public bool AddJob(string path) {
            JobRequest request = new JobRequest();
            request.Path = path;
            // If any of these three checks is true, nothing is queued.
            if (IsModalDialogShown || MessageBoxHelper.my() || FileDialogFactory.awn()) { return false; }
            // Capturing the caller's synchronization context means the job runs on that context's
            // thread, and this throws if the calling thread has none.
            Task.Factory.StartNew(new Action(request.Run), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            return true;
        }
        /// <summary>
        /// The first call creates the delegate and stores it in ActionCache, and later calls reuse
        /// it.
        /// </summary>
        public void ReloadDataConnectors() { Task.Factory.StartNew(ActionCache.ReloadDataConnectorsAction ?? (ActionCache.ReloadDataConnectorsAction = new Action(ActionCache.Instance.ReloadDataConnectors)), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()); }
        public void ReloadServerLinks() { Task.Factory.StartNew(ActionCache.ReloadServerLinksAction ?? (ActionCache.ReloadServerLinksAction = new Action(ActionCache.Instance.ReloadServerLinks)), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()); }
        public void ReloadSecuritySettings() { Task.Factory.StartNew(ActionCache.ReloadSecuritySettingsAction ?? (ActionCache.ReloadSecuritySettingsAction = new Action(ActionCache.Instance.ReloadSecuritySettings)), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()); }
        /// <summary>
        /// Unlike the other commands, this one uses TaskScheduler.Current instead of the captured
        /// context, so it can run on a thread-pool thread.
        /// </summary>
        public void ReloadLicenseInformation() { Task.Factory.StartNew(ActionCache.ReloadLicenseInformationAction ?? (ActionCache.ReloadLicenseInformationAction = new Action(ActionCache.Instance.ReloadLicenseInformation))); }
        
        public void ShowMainWindow() {
            if (IsModalDialogShown || MessageBoxHelper.my() || FileDialogFactory.awn()) { return; }
            Task.Factory.StartNew(ActionCache.ShowMainWindowAction ?? (ActionCache.ShowMainWindowAction = new Action(ActionCache.Instance.ShowMainWindow)), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }


        public static ServiceHost Host { get; private set; }

        static void SetHost(ServiceHost host) { Host = host; }

        public static void Start() {
            try {
                SetHost(new ServiceHost(typeof(LauncherController), new Uri[] { new Uri(ResourceStrings.aqa(1453157833)) }));
                // The endpoint address is relative to the base address given to the host above.
                Host.AddServiceEndpoint(typeof(ILauncherController), new NetNamedPipeBinding(), ResourceStrings.aqa(1453157874));
                
                Host.Open();                
            } catch (Exception e) {
				// A failure to start is reported with the exception message, and Host may then be
				// left set but not open.
				MessageBoxHelper.mz(String.Format(Localizer.Localize(ResourceStrings.aqa(1453157782)), StringUtil.AppendIfNotEndsWith(e.Message, ResourceStrings.aqa(1453150642), false)));
            }
        }

        /// <summary>
        /// Close errors are ignored, and Host keeps its reference after closing.
        /// </summary>
        public static void Stop() {
            try {
                if (Host != null) {
                    Host.Close();
                }
            } catch { }
        }

        private sealed partial class JobRequest {
            public string Path;
        }

        [Serializable]
        private sealed partial class ActionCache {
            public static Action ReloadDataConnectorsAction;
            public static Action ReloadServerLinksAction;
            public static Action ReloadSecuritySettingsAction;
            public static Action ReloadLicenseInformationAction;
            public static Action ShowMainWindowAction;
            public static readonly ActionCache Instance = new ActionCache();
        }
    }
}
