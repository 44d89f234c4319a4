/*
 * Answers with a single bool whether the current license key can be refreshed.
 */
namespace Morph.Server.FSLogic
{
    public interface ICachedLicenseFileCanRefreshEvaluator
    {
        bool EvaluateCanRefreshCurrentLicenseKey();
    }
}
