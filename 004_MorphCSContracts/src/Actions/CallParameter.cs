using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
namespace Morph.CSContracts.Actions
{
    //Represents a parameter in the [Call] action.
    public class CallParameter : CallParameterBase
    {
        //Constructor.
        public CallParameter() { }

        //Constructor.
        public CallParameter(TypifiedTextType type) : base(type) { }

        //Constructor.
        public CallParameter(string parameterName, TypifiedText value) : base(parameterName, value) { }

        //Constructor.
        public CallParameter(string parameterName, string columnName) : base(parameterName, columnName) { }

		/// <summary>
		/// Returns the name of the parameter (or property) as used in error messages when reporting validation errors.
		/// </summary>
		protected override string ValidationParameterName
		{
			// Label used by the required-name check in ValidateProperties, so a missing or empty
			// name is reported against "Parameter name".
			get { return "Parameter name"; }
		}

        //Clones the value type.
        public CallParameter Clone()
        {
            // Returns a new CallParameter with the same name and a Value made by Value.Clone().
            return this.Clone<CallParameter>();
        }
    }
}
