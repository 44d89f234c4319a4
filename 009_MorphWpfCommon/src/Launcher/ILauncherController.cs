/*
 * Contract for a launcher: add a job given a path, reload four kinds of configuration, and show
 * the main window.
 */
namespace Morph.Wpf.Common.Launcher
{
    public interface ILauncherController
    {
        public bool AddJob(string path);

        public void ReloadDataConnectors();

        public void ReloadServerLinks();

        public void ReloadSecuritySettings();

        public void ReloadLicenseInformation();

        public void ShowMainWindow();
    }

}
