/*
 * Abstract inner-error base whose code starts as the unspecified dynamic-licenses code.
 */
namespace Morph.Server.Dto.Error
{
    public abstract class DynamicLicensesInnerErrorDtoBase
        : InnerError
    {
        public DynamicLicensesInnerErrorDtoBase()
            : base()
        {
            this.code = DynamicLicensesErrorCode.UnspecifiedError;
        }
    }
}
