/*
 * WCF service contract through which a client sends the launcher commands: adding a job by path,
 * reloading configuration areas, or showing its main window.
 */
using System.ServiceModel;

// ReSharper disable once CheckNamespace

namespace Morph.CSContracts.Launcher;

[ServiceContract]
public interface ILauncherController
{
    [OperationContract]
    bool AddJob(string path);

    [OperationContract]
    void ReloadDataConnectors();

    [OperationContract]
    void ReloadServerLinks();

    [OperationContract]
    void ReloadSecuritySettings();

    [OperationContract]
    void ReloadLicenseInformation();

    [OperationContract]
    void ShowMainWindow();
}
