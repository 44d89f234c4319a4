/*
 * Keeps one process-wide license context in a static F# option and derives license results from
 * it. UpdateLicenseContext has to run first: until then the option is None, and every getter ends
 * up in the systemfail branch of GetLicenseContext. Key file path, feature and client-result
 * lookups all read the context through GetLicenseContext.
 */
namespace Morph.Engine.Licensing
{
    using System;
    using Morph.CSContracts.Errors;
    using Morph.FSContracts.LicensingTypes;
    using Result = Microsoft.FSharp.Core.FSharpResult<Types.LicenseFeatures, Morph.CSContracts.Errors.Error>;

    public static class LicenseContextStorage
    {
        internal static Microsoft.FSharp.Core.FSharpOption<LicenseContext> CurrentLicenseContext
        {
            get;
            set;
        }
        = null;

        public static LicenseResultForClients UpdateLicenseContext(
            LicenseContext newLicenseContext
        )
        {
            if (object.ReferenceEquals(newLicenseContext, null))
            {
                throw new ArgumentNullException(bq.bua(744113882));
            }

            // The context is stored before the result is computed, so it stays stored even if
            // computing that result fails.
            CurrentLicenseContext = Microsoft.FSharp.Core.FSharpOption<LicenseContext>.Some(newLicenseContext);
            var result = fu.epm(newLicenseContext);
            return result;
        }

        internal static Microsoft.FSharp.Core.FSharpOption<string> GetKeyFilePath()
        {
            var keyFilePath = LicensingHelpers.GetKeyFilePath(GetLicenseContext());
            return keyFilePath;
        }

        internal static LicenseContext GetLicenseContext()
        {
            var storedContext = CurrentLicenseContext;
            // F# represents None as null, so this is the case where no context has been set yet.
            if (object.ReferenceEquals(storedContext, null))
            {
                return Morph.FSContracts.Helper.systemfail<LicenseContext>(bq.bua(744113895));
            }
            return storedContext.Value;
        }

        internal static Result GetLicenseFeatures()
        {
            var licenseContext = GetLicenseContext();
            var licenseResult = fu.bwv(licenseContext);
            // An Error case is turned into the shared Error type, using the context. Any other
            // case is taken to be LicenseFeatures by the cast below.
            if (licenseResult is LicenseResult.Error licenseError)
            {
                return Result.NewError(LicensingHelpers.GetLicenseError(licenseError.item, licenseContext));
            }
            var features = (LicenseResult.LicenseFeatures)licenseResult;
            return Result.NewOk(features.item);
        }

        internal static Tuple<LicenseContext, LicenseResultForClients> GetLicenseContextWithResult()
        {
            // Both tuple items come from this one read of the stored context.
            var licenseContext = GetLicenseContext();
            return new Tuple<LicenseContext, LicenseResultForClients>(licenseContext, fu.epm(licenseContext));
        }
    }
}
