/*
 * Inner error whose code starts as the unspecified shared-connector code until set otherwise.
 */
namespace Morph.Server.Dto.Error
{
    public class SharedConnectorInnerErrorDtoBase : InnerError
    {
        public SharedConnectorInnerErrorDtoBase()
            : base()
        {
            this.code = SharedConnectorErrorCode.UnspecifiedError;
        }
    }
}
