/*
 * Names the log property key under which a context value is written.
 */
namespace Morph.CSContracts.Logging
{
    public static class LogProperty
    {
        public const string Ctx = "ctx";
    }
}
