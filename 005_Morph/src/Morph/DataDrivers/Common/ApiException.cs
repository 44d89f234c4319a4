/*
 * Holds an optional numeric status code next to the exception message, readable through Code so
 * callers can branch on it.
 */
using System;

namespace Morph.DataDrivers.Common
{
    public class ApiException : Exception
    {
        private readonly int? code;

        public ApiException(int? code)
        {
            this.code = code;
        }

        public ApiException(string message, int? code) : base(message)
        {
            this.code = code;
        }

        public int? Code => code;
    }
}
