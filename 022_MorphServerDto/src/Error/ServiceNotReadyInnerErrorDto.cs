/*
 * Error detail built from a code, kept in the inherited code field.
 */
namespace Morph.Server.Dto.Error
{
    public class ServiceNotReadyInnerErrorDto : InnerError
    {
        public ServiceNotReadyInnerErrorDto(string code)
        {
            this.code = code;
        }
    }
}
