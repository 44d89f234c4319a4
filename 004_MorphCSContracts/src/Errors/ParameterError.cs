namespace Morph.CSContracts.Errors
{
	/// <summary>
	/// Message goes to the base; OriginalMessage, ParameterName and ErrorSource are kept as given
	/// and never change after construction.
	/// </summary>
	public class ParameterError : Error
	{
		private readonly Source _errorSource;
		private readonly string _originalMessage = string.Empty;
		private readonly string _parameterName = string.Empty;

		public ParameterError(string message, string originalMessage, string parameterName, Source errorSource) : base(message)
		{
			_originalMessage = originalMessage;
			_parameterName = parameterName;
			_errorSource = errorSource;
		}
		public string OriginalMessage
		{
			get { return _originalMessage; }
		}
		public string ParameterName
		{
			get { return _parameterName; }
		}
		public Source ErrorSource
		{
			get { return _errorSource; }
		}

		public enum Source
		{
			/// <summary>
			/// Unspecified is the default value, used when no phase is given.
			/// </summary>
			Unspecified,
			/// <summary>
			/// The error is from the validation phase
			/// </summary>
			Validation,
			/// <summary>
			/// The error is from the evaluation phase
			/// </summary>
			Evaluation,
			/// <summary>
			/// The error is in what a user supplied (the files a web user uploaded with a web task)
			/// </summary>
			User
		}
	}
}
