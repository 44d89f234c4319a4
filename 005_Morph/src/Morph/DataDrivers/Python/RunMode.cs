/*
 * Two run modes for Python code: running a file, or running in a command.
 */
namespace Morph.DataDrivers.Python
{
    public enum RunMode
    {
        RunFile,
        RunInCommand
    }
}
