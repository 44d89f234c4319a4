/*
 * Describes the outcome of a license check: validity, a message, detail lines and the server
 * features the license enables. A new instance is invalid, with no message, empty details and
 * every feature switched off until the caller sets them.
 */
using System;

namespace Morph.Server.BusinessLogic.Model
{
   


    public class LicenseValidationResult
    {
        public bool IsValid { get; set; }
        public string[] Details { get; set; } = Array.Empty<string>();

        public string Message { get; set; }

        /// <summary>
        /// Builds an invalid result. Null details become an empty array, and LicenseFeatures keeps
        /// its all-false default.
        /// </summary>
        public static LicenseValidationResult Fail(string message, string[] details)
        {
            return new LicenseValidationResult()
            {
                IsValid = false,
                Message = message,   
                Details = details??Array.Empty<string>()
            };
        }

        /// <summary>
        /// By default all five features are denied, so a result that is never filled in grants
        /// nothing.
        /// </summary>
        public ServerLicenseFeatures LicenseFeatures { get; set; } = new ServerLicenseFeatures(
            isActiveDirectoryAllowed: false, 
            isMultiAccountAllowed: false, 
            isExternalServerJournalAllowed: false, 
            isUnlimitedApiServerSpaces: false,
            isAnyApiServerHttpMethod: false);

       
    }

    /// <summary>
    /// Immutable set of feature flags; the values are fixed at construction and have no setters.
    /// </summary>
    public class ServerLicenseFeatures
    {
        public bool IsActiveDirectoryAllowed { get; }
        public bool IsMultiAccountAllowed { get; }
        public bool IsExternalServerJournalAllowed { get; }

        public bool IsUnlimitedApiServerSpaces { get; }
        public bool IsAnyApiServerHttpMethod { get; }

        public ServerLicenseFeatures(bool isActiveDirectoryAllowed, bool isMultiAccountAllowed, bool isExternalServerJournalAllowed,
            bool isUnlimitedApiServerSpaces, bool isAnyApiServerHttpMethod)
        {
            this.IsActiveDirectoryAllowed = isActiveDirectoryAllowed;
            this.IsMultiAccountAllowed = isMultiAccountAllowed;
            this.IsExternalServerJournalAllowed = isExternalServerJournalAllowed;
            this.IsUnlimitedApiServerSpaces = isUnlimitedApiServerSpaces;
            this.IsAnyApiServerHttpMethod = isAnyApiServerHttpMethod;
        }
    }
}
