/*
 * Holds a serializable record that pairs a license source with its active flag and customer
 * details.
 */
using Morph.Engine.Licensing.Types;
using System;

internal static class LicenseModels
{
    [Serializable]
    internal sealed class LicenseRecord
    {
        internal LicenseSourceInfo Source;
        internal bool IsActive;
        internal CustomerInfo Customer;
    }
}
