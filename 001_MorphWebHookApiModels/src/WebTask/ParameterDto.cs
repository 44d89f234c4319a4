using System;
using Morph.WebHook.ApiModels.Exceptions;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class BaseWebTaskParameterDto
    {
        /// <summary>
        /// Will be the name of the control (and form input). Also the label will be same
        /// as the name unless a specific label property will not be defined in the WebTask
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// HTTP parameter name - by default the same as the <see cref="Name"/>
        /// in example if you would like to use ?param1={value} in the URL, the
        /// parameter name is set to param1 and the Name parameter to 'Your name'
        /// in such case the control in the HTML form will be labeled with Your name
        /// and parameter of the HTTP request will be param1
        /// </summary>
        public string HttpParameterName { get; set; }
        
        public string Label { get; set; }
        public string Note { get; set; }
        public string ValidationMessage { get; set; }
        public ControlType Control { get; set; }
        public bool IsRequired { get; set; }

        /// <summary>
        /// The base methods throw, so each parameter type must override parsing and rendering or
        /// inherit the string handling.
        /// </summary>
        public virtual void ParseValueFromRequest(string[] inputValue)
        {
            throw new NotImplementedException();
        }
        
        public virtual string ValueForHtmlControl()
        {
            throw new NotImplementedException();
        }
        
        public virtual void ValidateParameterValue(ValidationException validationException)
        {
        }
    }

    public abstract class WebTaskParameterDto<T> : BaseWebTaskParameterDto
    {
        public T DefaultValue { get; set; }
        
        public override void ParseValueFromRequest(string[] inputValue)
        {
            // Only string values get generic parsing; several inputs are joined with commas, so
            // ["a","b"] becomes "a,b".
            if (typeof(T) == typeof(string))
            {
                DefaultValue = (T) (object) string.Join(",", inputValue);
            }
            else
            {
                base.ParseValueFromRequest(inputValue);
            }
            // Clears the previous message, so a re-parsed value starts with no stale error.
            ValidationMessage = null;
        }
        
        public override string ValueForHtmlControl()
        {
            if (typeof(T) == typeof(string))
            {
                return (DefaultValue as string);
            }

            return base.ValueForHtmlControl();
        }
    }
}
