/*
 * Validation-error body with field errors and parameter errors.
 */
namespace Morph.WebHook.ApiModels
{
    public class ValidationErrorResponse : BaseApiErrorResponse
    {
        /// <summary>
        /// Starts as an empty array, while ParameterErrors stays null unless it is set.
        /// </summary>
        public ValidationErrorDto[] ValidationErrors { get; set; } = new ValidationErrorDto[0];
        
        public ValidationErrorResponse()
        {
            ErrorType = ValidationError;
        }

        public ParameterErrorDto[] ParameterErrors { get; set; }
    }
}
