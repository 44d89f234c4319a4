using System;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.Licensing
{
    public static partial class LicensingHelpers
    {
        /// <summary>
        /// The licence as the licence control and the server show it: its kind and the date or version it is bound
        /// to. It only describes the details it is given; it checks nothing.
        /// </summary>
        public static string GetLicenseInfo(LicenseDetails details)
        {
            switch (details)
            {
                case LicenseDetails.Professional professional:
                    return "Professional license, valid until " + professional.Item.ToString("yyyy-MM-dd");
                case LicenseDetails.Plus plus:
                    return "Plus license for version " + plus.Item;
                case LicenseDetails.ServerBasic basic:
                    return "Server Basic license, valid until " + basic.Item.ToString("yyyy-MM-dd");
                case LicenseDetails.ServerEnterprise enterprise:
                    return "Server Enterprise license, valid until " + enterprise.Item.ToString("yyyy-MM-dd");
                case LicenseDetails.ServerForTeams teams:
                    return "Server for Teams license, valid until " + teams.Item.ToString("yyyy-MM-dd");
                case LicenseDetails.CommandLine { Item: CommandLineWorkerRestriction.MaxVersion version }:
                    return "Command-line license for versions up to " + version.Item;
                case LicenseDetails.CommandLine { Item: CommandLineWorkerRestriction.ExpirtationDate date }:
                    return "Command-line license, valid until " + date.Item.ToString("yyyy-MM-dd");
                default:
                    return "Free license";
            }
        }

        /// <summary>
        /// One line for the logs and the diagnostics report: the licence, the free licence that stands in for a
        /// missing or faulty one and why, or the licence error.
        /// </summary>
        public static string GetLicenseDescriptionForLogs(LicenseResultForClients licenseResult)
        {
            switch (licenseResult)
            {
                case LicenseResultForClients.License license:
                    return GetLicenseInfo(license.Item.LicenseDetails);
                case LicenseResultForClients.FallbackFreeLicense fallback:
                    return "Free license (" + GetErrorMessage(fallback.Item) + ")";
                case LicenseResultForClients.Error error:
                    return "No license (" + GetErrorMessage(error.Item) + ")";
                default:
                    return string.Empty;
            }
        }
    }
}
