/*
 * Parses an upgrade string in URL query format into optional feature flags. TryFromString reports
 * bad input as an F# Result error, and FromString throws that error. None is the instance with
 * every flag off.
 */
namespace Morph.Server.BusinessLogic.Model
{
    using System;
    using System.Linq;
    using System.Web;

    public class SignalRUpgradedFeatures
    {
        public static readonly SignalRUpgradedFeatures None = new SignalRUpgradedFeatures(false);

        public bool ComputationsUseCausalityId { get; }

        public SignalRUpgradedFeatures(bool computationsUseCausalityId)
        {
            ComputationsUseCausalityId = computationsUseCausalityId;
        }

        public static SignalRUpgradedFeatures FromString(string str)
        {
            var result = TryFromString(str);
            // On an Error result ResultValue is null, so the stored exception is thrown; an Ok
            // result holds a non-null instance.
            return result.ResultValue ?? throw result.ErrorValue;
        }

        public static Microsoft.FSharp.Core.FSharpResult<SignalRUpgradedFeatures, Exception> TryFromString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return Microsoft.FSharp.Core.FSharpResult<SignalRUpgradedFeatures, Exception>
                    .NewError(new Exception("The upgrade string is empty."));
            }

            // Any text with an '=' passes this check. "computations=UseCausalityId" sets the flag,
            // as does "computations=usecausalityid" because matching ignores case.
            // "computations=Other" or "x=1" give an instance with the flag false.
            if (!str.Contains("="))
            {
                return Microsoft.FSharp.Core.FSharpResult<SignalRUpgradedFeatures, Exception>
                    .NewError(new Exception("The upgrade string was not properly formatted."));
            }

            bool compUsesCausalityId = false;
            string[] computationsValue = HttpUtility.ParseQueryString(str).GetValues("computations");
            if (computationsValue != null && computationsValue.Contains("UseCausalityId", StringComparer.InvariantCultureIgnoreCase))
            {
                compUsesCausalityId = true;
            }

            return Microsoft.FSharp.Core.FSharpResult<SignalRUpgradedFeatures, Exception>.NewOk(
                new SignalRUpgradedFeatures(compUsesCausalityId));
        }
    }
}
