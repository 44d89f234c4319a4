namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Finds running processes; each ProcessDetails returned owns its process and is disposed by the caller.
    /// </summary>
    public interface IProcessFinder
    {
        ProcessDetails[] GetByProcessName(string name);
        ProcessDetails CurrentProcess();
    }
}
