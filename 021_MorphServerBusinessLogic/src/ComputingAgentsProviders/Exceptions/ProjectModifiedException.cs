/*
 * Exception derived from SimplifiedException whose only data is the given message.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions
{
    public class ProjectModifiedException : SimplifiedException
    {
        public ProjectModifiedException(string message) : base(message)
        {
        }
    }
}
