/*
 * Error records for parameters and for fields, each holding a name and a list of messages.
 */
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels
{
    public class ParameterErrorDto
    {
        public ParameterErrorDto() {}
        
        /// <summary>
        /// Wraps the single message in a new list, so more messages can be added later.
        /// </summary>
        public ParameterErrorDto(string parameterName, string fieldErrorMessage)
        {
            ParameterName = parameterName;
            ErrorMessages = new List<string>(new[] { fieldErrorMessage });
        }
        
        public string ParameterName { get; set; }
        public List<string> ErrorMessages { get; set; }
    }
    
    public class ValidationErrorDto
    {
        public string Field { get; set; }
        public List<string> ErrorsMessages { get; set; }

        public ValidationErrorDto()
        {
        }

        /// <summary>
        /// Chains to the list constructor, which chains to the empty one, so both entry points set
        /// Field and ErrorsMessages the same way.
        /// </summary>
        public ValidationErrorDto(string field, string errorsMessage)
            :this(field, new List<string>(new[] { errorsMessage }))
        {
        }

        public ValidationErrorDto(string field, List<string> errorsMessages)
            :this()
        {
            Field = field;
            ErrorsMessages = errorsMessages;
        }
    }
}
