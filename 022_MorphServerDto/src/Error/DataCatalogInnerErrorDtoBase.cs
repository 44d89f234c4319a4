/*
 * Inner error whose code defaults to the unspecified data-catalog code; FromCode can set another.
 */
namespace Morph.Server.Dto.Error
{
    public class DataCatalogInnerErrorDtoBase : InnerError
    {
        public static DataCatalogInnerErrorDtoBase FromCode(string errorCode)
        {
            // Null or empty input yields null; otherwise the initializer, which runs after the
            // constructor, replaces the default code with errorCode.
            if (!string.IsNullOrEmpty(errorCode))
            {
                return new DataCatalogInnerErrorDtoBase { code = errorCode };
            }
            return null;
        }

        public DataCatalogInnerErrorDtoBase()
            : base()
        {
            this.code = DataCatalogErrorCode.UnspecifiedError;
        }
    }
}
