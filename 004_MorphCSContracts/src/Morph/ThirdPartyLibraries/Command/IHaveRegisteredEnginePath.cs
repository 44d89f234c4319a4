/*
 * Contract for holding a registered engine path that can be set or reset, alongside a read-only
 * executable schema lib string.
 */
namespace Morph.ThirdPartyLibraries.Command
{
    public interface IHaveRegisteredEnginePath
    {
        string ExecutionEngineExecutableSchemaLib { get; }
        string RegisteredEnginePath { get;  }
        void SetRegisteredEnginePath(string path);
        void ResetRegisteredEnginePath();
    }
}
