/*
 * Describes one error with a message, a target, nested Details and an optional InnerErrorDto.
 * Details starts as an empty array, so iterating it needs no null check unless null is assigned.
 */
using System;

namespace Morph.DataDrivers.BridaRen.Dto
{
	public class ErrorDto
	{
		private string message;
		private string target;
		private ErrorDto[] details = Array.Empty<ErrorDto>();
		private InnerErrorDto innerError;

		public ErrorDto()
		{

		}

		public string Message { get => message; set => message = value; }

		public string Target { get => target; set => target = value; }

		public ErrorDto[] Details { get => details; set => details = value; }

		public InnerErrorDto InnerError { get => innerError; set => innerError = value; }
	}
}
