/*
 * Exception derived from SimplifiedException holding only the message given at construction.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions
{
    public class ProjectNotFoundException : SimplifiedException
    {
        public ProjectNotFoundException(string message) : base(message)
        {
        }
    }
}
