/*
 * Exception carrying only a caller-supplied message, forwarded to Exception.
 */
using System;

namespace Morph.DataDrivers.Parquet
{
    public class UnsupportedColumnType : Exception
    {
        public UnsupportedColumnType(string message) : base( message )
        {
        }
    }
}
