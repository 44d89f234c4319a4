/*
 * Models a customer's address state as either None or a two-letter code. The code must be
 * non-blank when constructed, or ArgumentException is thrown.
 */
using System;

namespace Morph.DataDrivers.BridaRen.Model;

public abstract class CustomerCountryState
{
    protected CustomerCountryState()
    {}

    public sealed class None
        : CustomerCountryState;

    public class StateTwoLetterISOCode(string code)
        : CustomerCountryState
    {
        public string Value
        {
            get;
            set;
        } = !string.IsNullOrWhiteSpace(code)
                ? code
                : throw new ArgumentException("Value is null or empty.", nameof(code));
    }
}
