using System;
using Morph.Engine.Licensing;
using Morph.MorphLicensing;

namespace Morph.Engine.Licensing
{
    public static class Licensing
    {
        /// <summary>
        /// Unlike LicenseArtifactsToResultForTests, this returns only the feature result of a valid
        /// license.
        /// </summary>
        internal static LicenseFeaturesResult LicenseArtifactsToValidLicenseFeatureResult(LicenseContext context)
        {
            return LicenseValidation.LicenseArtifactToValidResultInternal(context);
        }

        internal static LicenseResultForTests LicenseArtifactsToResultForTests(LicenseContext context)
        {
            return LicenseValidation.LicenseArtifactToResultInternalForTest(context);
        }

        /// <summary>
        /// Validates the license for the server. This includes validating the following:
        /// 1. Artifacts - the artifact files in the License directory
        /// 2. Environment - the server's machine name / ip
        /// 3. Expiry date
        /// </summary>
        public static ServerLicenseResult ValidateLicenseForServer(LicenseContext licenseContext)
        {
            return LicenseValidation.ValidateLicenseForServerInternal(licenseContext);
        }

        /// <summary>
        /// Retrieves the client license info based on the local machine/user. 
        /// This method does not validate the license validity, only retrieves information to be presented in the UI.
        /// </summary>
        public static DesktopClientLicenseInfo GetDesktopClientLicenseInfo(LicenseContext licenseContext)
        {
            return LicenseValidation.GetDesktopClientLicenseInfoInternal(licenseContext);
        }

        /// <summary>
        /// Generates the user facing message for a license error.
        /// </summary>
        public static string GetErrorMessageFromResult(LicenseError error)
        {
            // The first two messages keep a {0} slot for the caller to fill with string.Format;
            // the other messages have no placeholder.
            switch (error.Tag)
            {
                // The path given for {0} is where the license file is searched, together with the
                // folder one level above it.
                case LicenseError.Tags.FailedToFindLicenseArtifacts:
                    return "Morph License is missing. Please save a license file here, or one level up: {0}";
                case LicenseError.Tags.LicenseArtifactCorrupted:
                    return @"Morph License artifact is corrupted or unable to decrypt: {0}. Please ensure the files belong to a valid Morph License. If issue persists, contact sales@vendor.example.";
                case LicenseError.Tags.MachineNameMismatch:
                    return "The license is bound to a different machine. Please review MorphLicense Server notifications for more details.";
                case LicenseError.Tags.LicenseHasExpired:
                    return "Morph License has expired. Please contact sales@vendor.example to extend your license or update your license file.";
                // Other and any tag not listed both fall back to the general contact message.
                case LicenseError.Tags.Other:
                default:
                    return "Morph License validation failed. Please contact sales@vendor.example";
            }
        }

        /// <summary>
        /// Signature built from the machine's environment info, in the same form the license check
        /// compares against.
        /// </summary>
        public static string GetSignature(EnvironmentInfo envInfo)
        {
            return LicenseValidation.GetSignatureFromEnvironmentInfo(envInfo);
        }
    }
}
