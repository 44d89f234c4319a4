using System;
using System.Globalization;

namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Provides human-readable attributes (e.g., license type, expiration date, and dev duration) based on the content of a valid TordaNix License Key for UI display.
/// This class serves as a view model to abstract the original license key representation.
/// </summary>
public abstract class LicenseKeyAttributes
{
    /// <summary>
    /// Closed hierarchy; each variant supplies its own display text for the UI and the fallback
    /// email.
    /// </summary>
    protected LicenseKeyAttributes()
    {}

    public sealed class Free : LicenseKeyAttributes
    {
        public override string AsText() => "Free demo license";
    }
    public sealed class Plus : LicenseKeyAttributes
    {
        public override string AsText() => "Plus license";
    }
    public sealed class Professional : LicenseKeyAttributes
    {
        public bool IsDemo { get; set; }
        public DateTime ExpirationDate { get; set; }

        public override string AsText()
        {
            // Uses the invariant date format, uppercased, so the text does not depend on the
            // user's locale.
            string text = this.ExpirationDate.ToString(CultureInfo.InvariantCulture).ToUpperInvariant();

            // IsDemo selects only the prefix wording; the date is the same in both branches.
            return IsDemo
                       ? "Demo (14 day trial) Professional license expired on " + text
                       : "Paid Professional license expired on " + text;
        }
    }

    public abstract string AsText();
}
