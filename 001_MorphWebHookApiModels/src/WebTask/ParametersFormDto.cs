/*
 * Form that holds a WebTask's parameters, a validation summary and request details, and can look
 * up one parameter by name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class ParametersFormDto
    {
        public List<BaseWebTaskParameterDto> Parameters { get; set; }

        public string ValidationSummary { get; set; }

        public RequestDto Request { get; set; }

        public T GetParameter<T>(string name) where T : BaseWebTaskParameterDto
        {
            // SingleOrDefault throws if two parameters share the name, and null comes back when
            // none matches or the match is not a T.
            return Parameters.SingleOrDefault(p => p.Name == name) as T;
        }

        public BaseWebTaskParameterDto GetParameter(string name)
        {
            return Parameters.SingleOrDefault(p => p.Name == name);
        }
    }
}
