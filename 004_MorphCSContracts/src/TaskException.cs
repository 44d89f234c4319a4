/*
 * Exception carrying validation errors, which are copied into an array at construction; a null
 * sequence throws ArgumentNullException, and an empty one gives an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts
{
	public class TaskException : Exception
	{
		private readonly Error[] _errors;

		public TaskException(IEnumerable<Error> errors)
		{
			if (errors == null)
			{
				throw new ArgumentNullException("errors");
			}

			_errors = errors.ToArray();
		}

		public Error[] Errors
		{
			get { return _errors; }
		}
	} //TaskException
}
