/*
 * Supplies an ILogger to code that needs one.
 */
namespace Morph.Server.BusinessLogic.Interfaces
{
    public interface ILoggerFactory
    {
        ILogger GetLogger();
    }
}
