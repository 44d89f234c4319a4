/*
 * Dynamic-license error for failed token retrieval. Beside the message it carries a contact email,
 * which is fixed at construction and exposed read-only.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
    public class DynamicLicenseTokenObtainException : DynamicLicenseGeneralException
    {
        private readonly string _contactEmail;

        public DynamicLicenseTokenObtainException(string message, string contactEmail) : base(message)
        {
            _contactEmail = contactEmail;
        }

        public string ContactEmail => _contactEmail;
    }
}
